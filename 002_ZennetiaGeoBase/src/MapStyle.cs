namespace Zennetia.GeoBase
{
	using System;
	using System.Collections;
    using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Text;
	
	using Zennetia.GeoBase.Exceptions;
    using Zennetia.GeoBase.Compiler.Preprocessor;
	using Zennetia.GeoBase.Compiler.Assembler;

	/// <summary>
	/// A compiled map style: bytecode, parameter slots and their values, properties and template
	/// variables. Parameter values are stored in the VM's integer form.
	/// </summary>
	public class MapStyle
	{
        internal byte[] Source;
		internal bool Encrypted;
		internal string SourceHash;
		internal int[] ParamValues;
		internal byte[] ByteCode;
		internal SymbolTable ParamNames;
		internal Hashtable ExposedParams;
		internal Hashtable Properties;
		internal Parser Parsed;
        internal Dictionary<string, object> TemplateVariables;
        private int m_HighestAuxiliaryLayer;
        private bool _signed;

		internal bool Signed
		{
            get { return _signed; }
		}

        internal Vm GetVM()
        {
            return new Vm(this);
        }

		/// <summary>
		/// Index positions match the reserved parameter slots, so this order must not change.
		/// </summary>
		internal static readonly List<String> DefaultParams = new List<string> {
            "****UNUSEDSLOT*****",
            "%SCALE",
            "%QUALITY",
            "%CENTER_LAT",
            "%CENTER_LON",
            "%HAVE_GLOBAL",
            "%PLATFORM",
            "%ZOOM",
            "%PSMEQ"
        };

		internal int HighestAuxiliaryLayer
		{
			get { return m_HighestAuxiliaryLayer;}
		}

		public string[] ParameterNames
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach ( DictionaryEntry de in ExposedParams )
				{
					list.Add( de.Key.ToString().TrimStart('%') );
				}

				return (string[])list.ToArray( typeof(String) );
			}
		}

		public bool HasParameter(string name)
		{
			return ExposedParams[FixName(name)] != null;
		}

        public void SetTemplateVariable(string name, object value)
        {
            TemplateVariables[name] = value;
        }

        public object GetTemplateVariable(string name)
        {
            object value;
            TemplateVariables.TryGetValue(name, out value);
            return value;
        }

		/// <summary>
		/// Unknown parameters read as 0 rather than throwing.
		/// </summary>
		public float GetParameterValue(string name)
		{
			object obj = ExposedParams[FixName(name)];
			if ( obj != null )
			{
				return Vm.FloatVal( ParamValues[(int)obj] );
			}

			return 0;
		}

		public void ClearParameter(string name)
		{
			object obj = ExposedParams[FixName(name)];
			if ( obj != null )
			{
				// -1 in VM form marks the parameter as undefined. The constructor uses the same
				// value for every slot.
				ParamValues[(int)obj] = Vm.IntVal( -1f );
			}
		}

		public string Name
		{
			get { return GetProperty( "name" ); }
		}

		public string Version
		{
			get { return GetProperty( "version" ); }
		}


        /// <summary>
        /// Id cut to at most 32 characters. A SourceHash Id is longer than 32 characters, so it is
        /// always cut.
        /// </summary>
        internal string ShortId {
            get {
                string id = Id;
                if (id != null && id.Length > 32) {
                    id = id.Substring(0, 32);
                }

                return id;
            }
        }

		/// <summary>
		/// Name_version when both properties are set, otherwise the hash of the source, so styles
		/// without metadata are still identified by their content.
		/// </summary>
		public string Id
		{
			get
			{
				if ( !String.IsNullOrEmpty( Name ) && !String.IsNullOrEmpty( Version ) )
					return String.Format( "{0}_{1}",
						Name, Version );

				return SourceHash;
			}
		}

		public string[] GetPropertyNames()
		{
			string[] names = new string[Properties.Count];
			Properties.Keys.CopyTo ( names, 0 );

			return names;
		}

		public string Description
		{
			get { return GetProperty( "description" ); }
		}

		public string GetProperty ( string name )
		{
			string val = (string)Properties[name.ToLower()];

			if ( val == null )
				return "";

			return val;
		}

		/// <summary>
		/// SHA-512 as uppercase hex, with no zero padding per byte. The byte 0x0A gives "A", not
		/// "0A", so the string length varies.
		/// </summary>
		static string GetHash ( byte[] source )
		{
            HashAlgorithm x = new SHA512CryptoServiceProvider();

            byte[] hash = x.ComputeHash( source );
            StringBuilder s = new StringBuilder(hash.Length * 2);
            for ( int b = 0; b < hash.Length; b++ )
            {
                s.Append( hash[b].ToString("X", CultureInfo.InvariantCulture ) );
            }
			
			return s.ToString();
		}

        /// <summary>
        /// Layout: version, parameters as (name, value, exposed), properties, auxiliary layer
        /// entries, then length-prefixed bytecode. The writer disposes the stream when it finishes.
        /// </summary>
        public void SaveToBinary(Stream s)
        {
            using (BinaryWriter wr = new BinaryWriter(s))
            {
                uint managedVersion = GbInit.GetManagedVersion();
                wr.Write(managedVersion);
                wr.Write(ParamNames.Strings.Count);
                for (int i = 0; i < ParamNames.Strings.Count; i++)
                {
                    string param = (string)ParamNames.Strings[i];
                    wr.Write(param);
                    wr.Write(ParamValues[i]);
                    wr.Write(ExposedParams.ContainsKey(param));
                }

                wr.Write(Properties.Count);
                foreach (DictionaryEntry de in Properties)
                {
                    wr.Write((string)de.Key);
                    wr.Write(de.Value.ToString());
                }

                // The reader does not read this section. It reads the bytecode length directly
                // after the properties.
                wr.Write(HighestAuxiliaryLayer);
                for (int i = 0; i < HighestAuxiliaryLayer; i++)
                {
                    wr.Write(i.ToString(CultureInfo.InvariantCulture));
                    wr.Write(i);
                }   

                wr.Write(ByteCode.Length);
                wr.Write(ByteCode);
            }
        }

        /// <summary>
        /// Throws MapStyleVersionMismatchException when the stored version differs from the running
        /// one. A style loaded this way has no source, hash or parser attached.
        /// </summary>
        public static MapStyle CreateFromBinary(System.IO.Stream s)
        {
            using (System.IO.BinaryReader r = new System.IO.BinaryReader(s))
            {
                uint managedVersion = r.ReadUInt32();
                if (managedVersion != GbInit.GetManagedVersion())
                {
                    String error = String.Format("Style created with version {0} but current version of GeoBase is {1}",
                        Settings.VersionToString(managedVersion), Settings.Version);
                    throw new MapStyleVersionMismatchException(error);
                }
                SymbolTable paramNames = new SymbolTable(0);
                Hashtable exposedParams = new Hashtable();
                List<int> paramValues = new List<int>();

                int paramCount = r.ReadInt32();
                for (int i = 0; i < paramCount; i++)
                {
                    string param = r.ReadString();
                    int value = r.ReadInt32();
                    bool exposed = r.ReadBoolean();

                    paramValues.Add(value);
                    int idx = paramNames.Strings.Count;
                    // Names must be registered in file order, so that each index lines up with its
                    // value in paramValues.
                    paramNames.StringLookup[param] = idx;
                    paramNames.Strings.Add(param);
                    if (exposed)
                    {
                        exposedParams[param] = idx;
                    }                  
                }

                Hashtable props = new Hashtable();
                int propCount = r.ReadInt32();
                for (int i = 0; i < propCount; i++)
                {
                    string param = r.ReadString();
                    string value = r.ReadString();
                    props[param] = value;
                }

                int byteCodeLength = r.ReadInt32();
                byte[] byteCodes = r.ReadBytes(byteCodeLength);
                
                MapStyle style = new MapStyle(byteCodes, paramNames, exposedParams, props);
                // Replaces the all-undefined values the constructor set with the saved ones.
                style.ParamValues = paramValues.ToArray();
                return style;
            }
        }

		MapStyle( byte[] ByteCodes, SymbolTable ParamNames, Hashtable ExposedParams, Hashtable Properties )
		{
			ByteCode = ByteCodes;
			this.ParamNames = ParamNames;
			this.ExposedParams = ExposedParams;
			this.Properties = Properties;
			TemplateVariables = new Dictionary<string, object>();

			// Initialise all params to undefined
			ParamValues = new int[ParamNames.Count];

			// Every slot starts undefined until it is set explicitly.
			for ( int i = 0; i < ParamValues.Length; i++ )
				ParamValues[i] = Vm.IntVal( -1f );
		}

		internal MapStyle ( byte[] source, bool encrypted, Parser Parsed, byte[] ByteCodes, bool signed)
			: this ( ByteCodes, Parsed.Params, Parsed.ExposedParams, Parsed.Properties )
		{
			Encrypted = encrypted;
			SourceHash = GetHash ( source );
			this.Parsed = Parsed;
			this.Source = source;
            m_HighestAuxiliaryLayer = Parsed.HighestAuxiliaryLayer;
            _signed = signed;
		}

		public MapStyle Clone()
		{
			// The clone is rebuilt from the parser, so parameter values go back to undefined and
			// template variables are not copied. It throws if the style came from
			// CreateFromBinary, because Parsed is null there.
			return new MapStyle( Source, Encrypted, Parsed, ByteCode, this._signed );
		}

		public void SetParameter ( string name, bool val )
		{
			SetParameter ( name, val ? 1.0f : 0.0f );
		}

		public void SetParameter ( string name, float val )
		{
			// Negative values are rejected, since -1 in VM form is the marker for undefined.
			if ( val < 0 )
				throw new ArgumentOutOfRangeException("val", 
					String.Format("Parameter values must be non-negative ({0})",val ) );

			SetParameter ( name, Vm.IntVal (val) );
		}

		/// <summary>
		/// Returns null and reports a single error message if preprocessing throws. It never
		/// returns partial output.
		/// </summary>
		static string PreProcess( Stream template, Dictionary<string, object> bindings, 
			out ArrayList errors, bool debugInfo )
		{
			errors = null;
			StringBuilder sb = new StringBuilder ();
            try
            {
                Preprocessor.Process(ReadStream(template), bindings, sb);
            }
            catch (Exception ex)
            {
                errors = new ArrayList();
                errors.Add(ex.Message);
                return null;
            }

			return sb.ToString ();
		}

        private static MapStyle GetResourceStyle(string mdlName)
        {
			// Embedded resource names are prefixed with this namespace path.
			string name = "Zennetia.GeoBase.MapStyle.MDL." + mdlName;
            if (mdlName.EndsWith(".ecm", StringComparison.OrdinalIgnoreCase))
            {
                ArrayList errors;
                return CreateFromEncrypted(Assembly.GetExecutingAssembly().GetManifestResourceStream(name), out errors, false);
            }
            return Create(Assembly.GetExecutingAssembly().GetManifestResourceStream( name ));
        }
        private static MapStyle GetResourceStyle( string mdlName, bool Encrypted )
        {
            string name = "Zennetia.GeoBase.MapStyle.MDL." + mdlName;
            if (!Encrypted)
            {
                return Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
            }

            ArrayList nonCriticalErrors;
            return CreateFromEncrypted(Assembly.GetExecutingAssembly().GetManifestResourceStream( name ), out nonCriticalErrors, false);
        }

        private static MapStyle GetResourceStyle( string mdlName, out ArrayList errors, bool Debug )
		{
            ArrayList warnings;
			string name = "Zennetia.GeoBase.MapStyle.MDL." + mdlName;
            if (mdlName.EndsWith(".ecm", StringComparison.OrdinalIgnoreCase))
            {
                return CreateFromEncrypted(Assembly.GetExecutingAssembly().GetManifestResourceStream(name), out errors, Debug);
            }
            return Create( ReadStream(Assembly.GetExecutingAssembly().GetManifestResourceStream( name )), false, out errors, out warnings, Debug );
		}


		static object padlock = new object();
		static MapStyle _Default = null;

        /// <summary>
        /// The default Navteq/Legacy map style bundled with geobase.
        /// </summary>
        public static MapStyle DefaultStyle
        {
            get
            {
                lock (padlock)
                {
                    if (_Default == null)
                    {
                        // Check if we've got a style set.
                        String styleMdlName = Settings.UseLegacyStyle ?
                            "legacy.ecm" : "navteq.ecm";

                        _Default = CompileInBuiltMapStyle("default", styleMdlName);
                    }
                    return _Default;
                }
            }
        }

		static MapStyle _Transparent = null;
        static MapStyle _Mobile = null;
        static MapStyle _Legacy = null;
        static MapStyle _vector = null;
        static MapStyle _speedLimits = null;
        static MapStyle _traffic = null;

        internal static MapStyle VectorStyle
        {
            get
            {
                lock (padlock)
                {
                    if (_vector == null)
                        _vector = CompileInBuiltMapStyle("vector", "vector.ecm");
                    return _vector;
                }
            }
        }

        internal static MapStyle VectorSpeedLimitsStyle
        {
            get
            {
                lock (padlock)
                {
                    if (_speedLimits == null)
                        _speedLimits = CompileInBuiltMapStyle("vector-speed-limits", "speedlimits.ecm");
                    return _speedLimits;
                }
            }
        }

        internal static MapStyle VectorTrafficStyle
        {
            get
            {
                lock (padlock)
                {
                    if (_traffic == null)
                        _traffic = CompileInBuiltMapStyle("vector-traffic", "traffic.ecm");
                    return _traffic;
                }
            }
        }

        /// <summary>
        /// Return MDL file that's bundled with GeoBase, intended for use
        /// on mobile devices with a small screen and few areas of similar
        /// size (especially towns)
        /// </summary>
        public static MapStyle MobileStyle
        {
            get
            {
                lock (padlock)
                {
                    if (_Mobile == null)
                    {
                        _Mobile = CompileInBuiltMapStyle("mobile", "mobile.ecm");
                    }
                    return _Mobile;
                }
            }
        }

        /// <summary>
        /// Return MDL file that's bundled with GeoBase, intended as a legacy style for compatability
        /// </summary>
        public static MapStyle LegacyStyle
        {
            get
            {
                lock (padlock)
                {
                    if (_Legacy == null)
                    {
                        _Legacy = CompileInBuiltMapStyle("legacy", "legacy.ecm");
                    }
                    return _Legacy;
                }
            }
        }

        /// <summary>
        /// Compile the named embedded MDL style.
        /// </summary>
        /// <exception cref="InvalidProgramException">If compilation fails.</exception>
        private static MapStyle CompileInBuiltMapStyle(string styleName, string styleFileName)
        {
            MapStyle style = GetResourceStyle(styleFileName);
            if (style == null)
                throw new InvalidProgramException(String.Format("Could not compile the {0} style", styleName));
            return style;
        }

        /// <summary>
        /// Return a fully transparent MDL guaranteed never to go outside of the area requested.
        /// </summary>
        public static MapStyle TransparentStyle
        {
            get
            {
                lock ( padlock )
                {
                    if ( _Transparent != null )
                        return _Transparent;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // A minimal empty map block, so nothing is drawn anywhere.
                        byte[] mdl = Encoding.ASCII.GetBytes(String.Format("BEGIN MAP\nEND MAP"));
                        ms.Write(mdl, 0, mdl.Length);
                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                        _Transparent = Create(ms);
                    }

                    return _Transparent;
                }
            }
        }
        /// <summary>
        /// Creates a MapStyle from the given stream containing MDL
        /// </summary>
        /// <param name="Chameleon">The MDL source, MDL can be binary (ECM) or can be text based (MDL)</param>
        /// <returns>A new MapStyle with the MDL from Chameleon stream</returns>
        /// <remarks>For a faster startup, the binary version of the style can be
        /// loaded using the CreateFromBinary function, rather than parsing the text contents each
        /// time. Be sure to check for failure to prevent an exception</remarks>
        public static MapStyle Create(Stream Chameleon)
        {
            ArrayList errors;
			return Create( Chameleon, out errors, false );
        }
		public static MapStyle Create(string filename, out ArrayList Errors, bool DebugInfo)
		{
			using ( FileStream fs = new FileStream ( 
				filename, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			{
                ArrayList warnings;
                return Create(MapStyle.ReadStream(fs), Path.GetExtension(filename).ToLower() == ".ecm", out Errors, out warnings, DebugInfo);
            }
        }

        public static MapStyle Create(string filename, out ArrayList Errors, out ArrayList warnings, bool DebugInfo)
        {
            using (FileStream fs = new FileStream(
                filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Create(MapStyle.ReadStream(fs), Path.GetExtension(filename).ToLower() == ".ecm", out Errors, out warnings, DebugInfo);
            }
        }

        /// <summary>
        /// Creates a MapStyle from the given encrypted Chameleon stream, populating Errors
        /// </summary>
        public static MapStyle CreateFromEncrypted(Stream Chameleon, out ArrayList Errors, bool DebugInfo)
		{
            ArrayList warnings;
            using (MemoryStream source = ReadStream( Chameleon ))
            {
                return Create(source, true, out Errors, out warnings, DebugInfo);
            }
        }

        /// <summary>
        /// Creates a MapStyle from the given filename containing MDL
        /// </summary>
        /// <param name="filename">The MDL source, MDL can be binary (ECM) or can be text based (MDL)</param>
        /// <returns>A new MapStyle with the MDL from Chameleon stream</returns>
        /// <remarks>For a faster startup, the binary version of the style can be
        /// loaded using the CreateFromBinary function, rather than parsing the text contents each
        /// time. Be sure to check for failure to prevent an exception</remarks>
        public static MapStyle Create(string filename)
        {
			ArrayList errors;
			return Create( filename, out errors, false );
		}

		/// <summary>
		/// Copies the remaining stream into memory and rewinds the copy to the start. The source
		/// stream is not disposed here.
		/// </summary>
		private static MemoryStream ReadStream( Stream s )
		{
			MemoryStream ms = new MemoryStream();

			int len = 0;
			System.Byte[] buffer = new byte[1024];
			while ((len = s.Read(buffer, 0, buffer.Length)) > 0)
			{
				ms.Write(buffer, 0, len);
			}
			ms.Seek(0, System.IO.SeekOrigin.Begin);
			return ms;
		}

        /// <summary>
        /// Creates a MapStyle from the given stream containing MDL
        /// </summary>
        /// <param name="Chameleon">The MDL source, MDL can be binary (ECM) or can be text based (MDL)</param>
		/// <param name="Errors">A list of the critical errors that caused the style to fail to compile</param>
		/// <param name="DebugInfo">True to generate more debug information when compiling</param>
		/// <returns>A new MapStyle with the MDL from Chameleon stream</returns>
        /// <remarks>For a faster startup, the binary version of the style can be
        /// loaded using the CreateFromBinary function, rather than parsing the text contents each
        /// time. Be sure to check for failure to prevent an exception</remarks>
		public static MapStyle Create ( Stream Chameleon, out ArrayList Errors, bool DebugInfo )
		{
            ArrayList warnings;
			return Create( Chameleon, out Errors, out warnings, DebugInfo );
		}

        /// <summary>
        /// Creates a MapStyle from the given stream containing MDL
        /// </summary>
        /// <param name="Chameleon">The MDL source, MDL can be binary (ECM) or can be text based (MDL)</param>
        /// <param name="Errors">A list of the critical errors that caused the style to fail to compile</param>
        /// <param name="Warnings">A list of non-critical errors that may not have an effect on rendering</param>
        /// <param name="DebugInfo">True to generate more debug information when compiling</param>
        /// <returns>A new MapStyle with the MDL from Chameleon stream</returns>
        /// <remarks>For a faster startup, the binary version of the style can be
        /// loaded using the CreateFromBinary function, rather than parsing the text contents each
        /// time. Be sure to check for failure to prevent an exception</remarks>
        public static MapStyle Create(Stream Chameleon, out ArrayList Errors, out ArrayList Warnings, bool DebugInfo)
		{
			using( MemoryStream source = ReadStream(Chameleon) )
			{
                return Create( source, false, out Errors, out Warnings, DebugInfo );
            }
		}

        internal static MapStyle Create( MemoryStream source, bool encrypted, out ArrayList Errors, out ArrayList Warnings, bool DebugInfo)
        {
            string preprocessed;
            return Parse( source, null, encrypted, out Errors, out Warnings, out preprocessed, DebugInfo );
        }

		/// <summary>
		/// Pipeline: decrypt, preprocess, parse, generate code. Any step with errors returns null
		/// with Errors set. Warnings can still be set when compilation succeeds.
		/// </summary>
		static MapStyle Parse ( MemoryStream source, Dictionary<string, object> bindings, 
			bool encrypted, out ArrayList Errors, out ArrayList Warnings, out String preprocessedSource, 
			bool DebugInfo )
		{
            Errors = null;
            Warnings = null;
            bool signed = false;
            Stream decrypted = source;

            if (source == null)
                throw new ArgumentNullException("source");

            if (encrypted)
            {
                // The signed flag comes only from decryption, so plain sources are never signed.
                decrypted = ReadStream(Crypto.Decrypt( source, out signed ));
            }
			
			if ( bindings == null )
				bindings = new Dictionary<string, object> ();

            preprocessedSource = PreProcess ( decrypted, bindings, out Errors, DebugInfo );

            if (preprocessedSource == null || Errors != null)
				return null;

			MemoryStream preprocessedStream = new MemoryStream ( Encoding.UTF8.GetBytes ( preprocessedSource ) );
			Scanner scan = new Scanner( preprocessedStream );
			Parser parse = new Parser( scan );
			parse.Debug = true;

            parse.Parse();

            if (parse.warnings.Count > 0)
                Warnings = parse.warnings.AllWarnings;

			if ( parse.errors.count > 0 )
			{
				Errors = parse.errors.ErrorList;
				return null;
			}

            MemoryStream ms = new MemoryStream();

            parse.Write(ms);

			// Try again to catch errors that only get thrown at codegen, such as memory being exceeded.
			if ( parse.errors.count > 0 )
			{
				Errors = parse.errors.ErrorList;
				return null;
			}


            // The hash and Source are taken from the original, still encrypted bytes, not the
            // decrypted text.
            MapStyle ret = new MapStyle(source.ToArray(), encrypted, parse, ms.ToArray(), signed);
            if (ret != null)
            {
                foreach (KeyValuePair<string, object> kvp in bindings)
                {
                    ret.SetTemplateVariable(kvp.Key, kvp.Value);
                }
            }

            return ret;
		}

		internal void SetParameter ( string name, int val )
		{
			object obj = ExposedParams[ FixName( name ) ];

            if (obj != null && ParamValues[(int)obj] != val)
            {
                ParamValues[(int)obj] = val;
            }
		}

		/// <summary>
		/// Names are case-insensitive and get a '%' prefix, so "zoom" and "%ZOOM" match. An empty
		/// name throws.
		/// </summary>
		internal string FixName( string name )
		{
			if ( name.Length == 0 )
				throw new UnexpectedArgumentException( "Parameter name is an empty string" );

			if ( name[0] != '%' )
				name = '%' + name;

			return name.ToUpper();
		}
	}
}
