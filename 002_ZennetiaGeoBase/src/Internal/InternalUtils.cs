/*
 * Declares attribute classes that only record data on declarations. Some are markers with no
 * fields. The rest store header, enum, struct and type names, pack values, default literals and
 * array sizes in public fields. No attribute here does more than store its constructor arguments.
 */
using System;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// Used to make an interop class indestructible during obfuscation
	/// </summary>
	class InteropClassAttribute : Attribute
	{
	}

	/// <summary>
	/// Can be applied to almost every kind of declaration. It is marked with itself, as are several
	/// attributes below.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
	                | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property
	                | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface
					| AttributeTargets.Delegate)]
	[Unobfuscated]
	class UnobfuscatedAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Enum)]
	[Unobfuscated]
	class MakeNativeEnum : Attribute
	{
		public readonly string HeaderName;
		public readonly string EnumName;
		public readonly string PrefixName;

		/// <summary>
		/// Only this constructor and the one-argument form, which passes null, assign PrefixName.
		/// </summary>
		public MakeNativeEnum(string headerName, string enumName, string prefixName)
		{
			HeaderName = headerName;
			EnumName = enumName;
			PrefixName = prefixName;
		}

		public MakeNativeEnum(string headerName) : this(headerName, null, null)
		{
		}

		/// <summary>
		/// PrefixName is not assigned here and stays null, as with the one-argument form.
		/// </summary>
		public MakeNativeEnum(string headerName, string enumName)
		{
			HeaderName = headerName;
			EnumName = enumName;
		}
	}

	[AttributeUsage(AttributeTargets.Enum)]
	class MakeJsEnumAttribute : Attribute
	{
		public readonly string JSFileName;
		public readonly string EnumName;
		public readonly string FileName;

		/// <summary>
		/// The JSName argument is stored in JSFileName.
		/// </summary>
		public MakeJsEnumAttribute(string JSName, string enumName, string fileName)
		{
			JSFileName = JSName;
			EnumName = enumName;
			FileName = fileName;
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	class DeclareDefaultLiteralValue : Attribute
	{
		public string DefaultValue;

		public DeclareDefaultLiteralValue(string defaultValue)
		{
			DefaultValue = defaultValue;
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	class DeclareNativeType : Attribute
	{
		public string type;

		public DeclareNativeType(string type)
		{
			this.type = type;
		}
	}

	[AttributeUsage(AttributeTargets.Struct)]
	[Unobfuscated]
	class MakeNativeStruct : Attribute
	{
		public string headerName;
		public string structName;
		public string cName;
		public int pack;
		public string[] nativeNamespaces;

		/// <summary>
		/// The shorter constructors all lead to the five-argument one. Missing values become cName
		/// "", pack 0 and an empty namespace array.
		/// </summary>
		public MakeNativeStruct(string headerName, string structName)
			: this(headerName, structName, "", 0) { }

		public MakeNativeStruct(string headerName, string structName, string cName)
			: this(headerName, structName, cName, 0) { }

		public MakeNativeStruct(string headerName, string structName, int pack)
			: this(headerName, structName, "", pack) { }

		public MakeNativeStruct(string headerName, string structName, string[] nativeNamespaces, int pack) :
			this(headerName, structName, nativeNamespaces, pack, "")
		{
		}

		public MakeNativeStruct(string headerName, string structName, string cName, int pack)
			: this(headerName, structName, new string[0], pack, cName) { }


		/// <summary>
		/// Stores its arguments as given, with no checks, so a null nativeNamespaces passed in
		/// stays null.
		/// </summary>
		public MakeNativeStruct(string headerName, string structName, string[] nativeNamespaces, int pack, string cName)
		{
			this.headerName = headerName;
			this.structName = structName;
			this.pack = pack;
			this.cName = cName;
			this.nativeNamespaces = nativeNamespaces;
		}
	}


	[AttributeUsage(AttributeTargets.Field)]
	[Unobfuscated]
	class CustomNativeName : Attribute
	{
		public string name;
		public bool keepPrefix;

		/// <summary>
		/// keepPrefix stays false unless the two-argument constructor is used.
		/// </summary>
		public CustomNativeName(string name)
		{
			this.name = name;
		}

		public CustomNativeName(string name, bool keepPrefix)
		{
			this.name = name;
			this.keepPrefix = keepPrefix;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	[Unobfuscated]
	class CustomNativeType : Attribute
	{
		public string type;

		public CustomNativeType(string type)
		{
			this.type = type;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	[Unobfuscated]
	class CustomNativeArray : Attribute
	{
		public string type;
		public string size;

		/// <summary>
		/// Both constructors keep size as text: 16 becomes "16", while the string form stores a
		/// macro name as written.
		/// </summary>
		public CustomNativeArray(string type, int size)
		{
			this.type = type;
			this.size = size.ToString();
		}

		public CustomNativeArray(string type, string macroSizeDefinition)
		{
			this.type = type;
			this.size = macroSizeDefinition;
		}
	}
}
