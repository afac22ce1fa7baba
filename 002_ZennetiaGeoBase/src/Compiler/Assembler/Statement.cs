using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//!!! THIS IS WHERE INSTRUCTIONS ARE DEFINED !!!
	//statements evaluated once on inout, which are not written to the output proram

	internal class Statement
	{
		public OpCodes code;
		public int address;

		/// <summary>
		/// Every subclass that writes output must supply a size and Emit, because the base versions
		/// throw.
		/// </summary>
		public virtual int SizeInWords
		{
			get { throw new NotImplementedException(); }
		}

		public virtual void Emit(ArrayList prog)
		{
			throw new NotImplementedException();
		}

		public virtual bool Optimise()
		{
			return false;
		}

		public virtual void ReportBadSuffixLocation()
		{
			throw new NotImplementedException();
		}
	}

	internal class LabelStatement : Statement
	{
		public string name;

		public LabelStatement(string n)
		{
			name = n;
		}

		/// <summary>
		/// A label only marks an address and takes no words.
		/// </summary>
		public override int SizeInWords
		{
			get { return 0; }
		}

		public override void Emit(ArrayList prog)
		{
		}
	}

	//VERY nice class, can take either ints or objects, so the compiler can
	//work with both. They're basically params for instructions
	internal class Instruction : Statement
	{
		private readonly object[] _objects;
		private readonly int[] _ints;

		public Instruction(OpCodes code, object[] objects)
		{
			this.code = code;
			_objects = objects;
		}

		public Instruction(OpCodes code, params int[] ints)
		{
			this.code = code;
			_ints = ints;
		}

		public override int SizeInWords
		{
			get
			{
				if (_objects != null)
				{
					int n = 1;

					foreach (object O in _objects)
					{
						// A double counts as two words, ints and floats as one each, and any other
						// type throws.
						if (O is int || O is float)
						{
							++n;
						}
						else if (O is double)
						{
							n += 2;
						}
						else
						{
							throw new Exception("cam file parsing is broken");
						}
					}

					return n;
				}
				else
				{
					return _ints.Length + 1;
				}
			}
		}

		public override void Emit(ArrayList prog)
		{
			prog.Add((int) code);

			if (_objects != null)
			{
				// Arguments are written last-first, so callers list them in reverse.
				for (int x = _objects.Length; x > 0; x--)
				{
					prog.Add(_objects[x - 1]);
				}
			}
			else
			{
				for (int x = _ints.Length; x > 0; x--)
				{
					prog.Add(_ints[x - 1]);
				}
			}
		}
	}
}
