/*
 * Gives each distinct drawing object a numeric id and emits its creation statement into the
 * program the first time that object's key is seen. Ids start at 1, and the key is the uppercased
 * ToString result, so objects with equal keys share one id and one statement.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//a symbol table that stores object DrawObjects
	internal class ObjectSymbolTable : SymbolTable
	{
		public bool Debug = true;

		private readonly Hashtable objects = new Hashtable();
		private readonly ArrayList _program;

		public ObjectSymbolTable(ArrayList program) : base(1)
		{
			_program = program;
		}

		public DrawObject GetObject(int obj)
		{
			return (DrawObject) objects[obj];
		}

		public int Id(DrawObject obj)
		{
			var str = obj.ToString().ToUpper();
			if (StringLookup[str] != null)
			{
				return Id(str);
			}
			int id = Id(str);
			objects[id] = obj;
			// The statement is emitted only on first registration; later duplicates return the
			// existing id without adding anything to the program.
			_program.Add(obj.Emit());
			return id;
		}

		public string GetString(int obj)
		{
			return ((DrawObject) objects[obj]).ToString();
		}
	}
}
