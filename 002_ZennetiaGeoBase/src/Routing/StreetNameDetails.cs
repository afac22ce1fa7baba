/*
 * Holds the names, location and number of one street, built from an Address, and turns them into
 * display strings and comparisons for route directions. The public constructor copies the
 * location, both street number forms and the name-info array out of the address. Display strings
 * are built from the primary name plus a lazily cached string of the other names. NameMatches
 * decides whether two streets count as the same road, ignoring a direction letter that only one
 * side carries. The nested SingleStreetNameDetails stands for a street known by a single plain
 * name, and a shared empty instance of it is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;


namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// This class encapsulates multiple street names in a StreetNameDetails
	/// to allow appropriate callouts of the many street names that may exist
	/// for one street.
	/// </summary>
	[JSONSerializable]
	public class StreetNameDetails
	{
        /// <summary>
        /// Set to LatLon.Empty when the address has no raw address, and GetHashCode skips it in
        /// that case.
        /// </summary>
        [Serialize] private LatLon _location;
	    [OptionalMember][Serialize] private int _streetNumber;
        [OptionalMember][Serialize(StartAtVersion = "4.34.0.0")] private string _streetNumberFull;
        /// <summary>
        /// Never null after the public constructor, which substitutes an empty array; Equals and
        /// GetHashCode read its Length and elements directly.
        /// </summary>
        [Serialize] private Address.NameInfo[] _underlyingNameInfos;
        /// <summary>
        /// Null means not yet computed; once computed it holds the joined non-primary names with a
        /// leading space, or an empty result.
        /// </summary>
        private string _additionalNamesCache;
        internal const string RampName = "Ramp";

        /// <summary>
        /// Rejects a null address with ArgumentException before any field is read.
        /// </summary>
        public StreetNameDetails( Address address )
        {
            if( address == null )
                throw new ArgumentException( "StreetNameDetails cannot be constructed with a null address." );

            _location = (address.RawAddress == null) ? LatLon.Empty : address.RawAddress.Location;
            _streetNumber = address.Number;
            _streetNumberFull = address.StreetNumberFull;
            _underlyingNameInfos = address.ExtendedNameInfo ?? new Address.NameInfo[0];
        }

	    /// <summary>
	    /// Delegates to the public constructor with the address wrapped by addrEx.
	    /// </summary>
	    internal StreetNameDetails( AddressEx addrEx )
            : this( addrEx.m_addr )
	    {
	    }

        /// <summary>
        /// Leaves every field at its default; SingleStreetNameDetails builds on this and overrides
        /// the members that would read those fields.
        /// </summary>
        protected StreetNameDetails()
        {
        }

        public virtual LatLon Location
        {
            get { return _location; }
        }

        /// <summary>
        /// Appends the cached additional names to the primary name, for example primary "Main St"
        /// and other name "Hwy 9" give "Main St Hwy 9".
        /// </summary>
        public virtual string ConcatenatedName
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append( PrimaryName );
                sb.Append( GetAdditionalNames() );
                return sb.ToString();
            }
        }
        [Obsolete( "Use ConcatenatedName" )]
        public virtual string CatName
        {
            get { return ConcatenatedName; }
        }

        /// <summary>
        /// Passes the effective street number and the concatenated name to the default formatter,
        /// so the number placement follows the given culture.
        /// </summary>
        public virtual string GetConcatenatedNameWithNumber( string culture )
        {
            var formatter = AddressFormatter.Default;
            var structuredAddress = new StructuredAddressData
            {
                StreetNumber = StreetNumberFull,
                StreetNames = new[] { ConcatenatedName } 
            };
            return formatter.GetShortLineForm( structuredAddress, culture );
        }
        [Obsolete( "Use GetCatNameWithNumber(string culture)" )]
        public virtual string CatNameWithNumber
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append( PrimaryNameWithNumber );
                sb.Append( GetAdditionalNames() );
                return sb.ToString();
            }
        }

        /// <summary>
        /// The space is added only for a non-empty result, so a street with no other names gets no
        /// trailing space after its primary name.
        /// </summary>
        private string GetAdditionalNames()
        {
            if( _additionalNamesCache == null )
            {
                _additionalNamesCache = Address.GetConcatenatedNonPrimarySegmentFromAllNames( _underlyingNameInfos );
                if (! string.IsNullOrEmpty( _additionalNamesCache ))
                    _additionalNamesCache = " " + _additionalNamesCache;
            }
            return _additionalNamesCache;
        }

        /// <summary>
        /// Uses the first name info flagged primary, with its direction, and returns an empty
        /// string when none is flagged.
        /// </summary>
        public virtual string PrimaryName
        {
            get
            {
                var found = ArrayUtils.Find( _underlyingNameInfos, nInfo => nInfo.IsPrimaryName );
                return found == null ? string.Empty : found.NameWithDirection;
            }
        }

        public virtual string GetPrimaryNameWithNumber( string culture )
        {
            var formatter = AddressFormatter.Default;
            var structuredAddress = new StructuredAddressData
            {
                StreetNumber = StreetNumberFull,
                StreetNames = new[] { PrimaryName }
            };
            return formatter.GetShortLineForm( structuredAddress, culture );
        }

        [Obsolete( "Please use GetPrimaryNameWithNumber(string culture)" )]
		public virtual string PrimaryNameWithNumber
		{
			get
            {
                return GetPrimaryNameWithNumber( "en-US" );
            }
		}

        [Obsolete("Please use 'StreetNumberFull'")]
        public virtual int StreetNumber
        {
            get { return _streetNumber; }
        }

        /// <summary>
        /// Prefers the full string; otherwise a positive integer number is converted, for example
        /// 42 gives "42", while 0 gives null.
        /// </summary>
        public virtual string StreetNumberFull
        {
            get { return _streetNumberFull ?? (  _streetNumber > 0 ? _streetNumber.ToString() : null ); }
        }

        /// <summary>
        /// Keeps only name infos flagged as highway names, keeping their directions.
        /// </summary>
        public virtual string[] HighwayNames
        {
            get 
            {
                var highways = ArrayUtils.FindAll( _underlyingNameInfos, nInfo => nInfo.IsHighwayName );
                return ArrayUtils.ConvertAll( highways, nInfo => nInfo.NameWithDirection );
            }
        }

        /// <summary>
        /// Unlike NamesArrayWithDirection, these are the bare names; NameMatches searches them.
        /// </summary>
        public virtual string[] RawNamesArray
        {
            get { return ArrayUtils.ConvertAll( _underlyingNameInfos, nInfo => nInfo.Name ); }
        }

        public virtual string[] NamesArrayWithDirection
        {
            get { return ArrayUtils.ConvertAll( _underlyingNameInfos, nInfo => nInfo.NameWithDirection ); }
        }
        
        /// <summary>
        /// Removes a trailing space plus one letter when that letter equals the first character of
        /// the name of any DirectionOnSign value other than None; for example "Main St X" becomes
        /// "Main St" when some value's name starts with X. Otherwise the string is returned
        /// unchanged.
        /// </summary>
        internal static string WithoutDirection( string street )
        {
            foreach( Address.DirectionOnSign value in Enum.GetValues( typeof( Address.DirectionOnSign ) ) )
            {
                if (value != Address.DirectionOnSign.None && street.Length > 1 && street[street.Length - 2] == ' ' && street[street.Length - 1] == value.ToString()[0])
                    return street.Substring( 0, street.Length - 2);
            }
            return street;
        }
        
		/// <summary>
		/// Formats with the en-US culture.
		/// </summary>
		public override string ToString()
		{
            return GetConcatenatedNameWithNumber( "en-US" );
		}

        /// <summary>
        /// Builds new NameInfo objects with the four fields copied and assigns them to addr, so
        /// addr does not hold this instance's objects; a null array yields an empty one.
        /// </summary>
        internal void PopulateNameInfos(Address addr)
        {
            var names = new List<Address.NameInfo>();

            foreach( var n in _underlyingNameInfos ?? new Address.NameInfo[0] )
            {
                names.Add( new Address.NameInfo
                {
                    DirectionOnSign = n.DirectionOnSign,
                    IsHighwayName = n.IsHighwayName,
                    IsPrimaryName = n.IsPrimaryName,
                    Name = n.Name
                });
            }

            addr.ExtendedNameInfo = names.ToArray();
        }

        /// <summary>
        /// True when the string is at least three characters, its second-to-last character is a
        /// space and it ends in E, N, S or W; "Elm St N" is suffixed, "N" is not.
        /// </summary>
        internal static bool Suffixed(string s)
        {
            var length = s.Length;
            if (length < 3)
                return false;
            if( s[ length - 2 ] != ' ')
                return false;

            switch (s[length - 1])
            {
                case 'E':
                case 'N':
                case 'S':
                case 'W':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the string starts with E, N, S or W followed by a space; "N Main" is prefixed,
        /// "NW Main" is not, because its second character is 'W'.
        /// </summary>
        internal static bool Prefixed( string s )
        {
            if( s == null )
                return false;
            var length = s.Length;
            if( length < 3 )
                return false;
            if (s.Length < 3 )
                return false;
            if( s[1] != ' ' )
                return false;
            
            switch( s[0] )
            {
                case 'E':
                case 'N':
                case 'S':
                case 'W':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A direction prefix or suffix is stripped only when one side has it and the other does
        /// not. "N Main St" against "Main St" strips to "Main St" on both sides and matches, while
        /// "N Main St" against "S Main St" keeps both prefixes and fails the direct comparison.
        /// </summary>
        internal bool NameMatches( StreetNameDetails other, double turnAngle )
        {
            var primaryName = PrimaryName;
            var otherPrimaryName = other.PrimaryName;
            if( !Prefixed( primaryName ) || !Prefixed( otherPrimaryName ) )
            {
                if( Prefixed( primaryName ) )
                    primaryName = primaryName.Substring( 2 );
                if( Prefixed( otherPrimaryName ) )
                    otherPrimaryName = otherPrimaryName.Substring( 2 );
            }
            if (!Suffixed(primaryName) || !Suffixed(otherPrimaryName))
            {
                if (Suffixed(primaryName))
                    primaryName = primaryName.Substring(0, primaryName.Length - 2);
                if (Suffixed(otherPrimaryName))
                    otherPrimaryName = otherPrimaryName.Substring(0, otherPrimaryName.Length - 2);
            }

            if( primaryName == otherPrimaryName )
                return true;
            // A blank primary name on either side counts as a match when the turn is smaller than
            // TurnClassifier.minDetectableTurn, which is 11 degrees, in either direction.
            if( string.IsNullOrWhiteSpace( primaryName ) && Math.Abs( turnAngle ) < TurnClassifier.minDetectableTurn )
                return true;
            if( string.IsNullOrWhiteSpace( otherPrimaryName ) && Math.Abs( turnAngle ) < TurnClassifier.minDetectableTurn )
                return true;
            // As a last resort, either street's raw names may contain the other's primary name, in
            // its original or stripped form.
            return ArrayUtils.Contains( RawNamesArray, other.PrimaryName ) || 
                   ArrayUtils.Contains( RawNamesArray, otherPrimaryName ) || 
                   ArrayUtils.Contains( other.RawNamesArray, PrimaryName ) || 
                   ArrayUtils.Contains( other.RawNamesArray, primaryName );
        }

        /// <summary>
        /// Two instances are equal when location, effective street number and every name info match
        /// in the same order.
        /// </summary>
        public override bool Equals( object obj )
		{
		    var other = obj as StreetNameDetails;
		    if( other == null )
                return false;

            if( _location != other._location ||
                this.StreetNumberFull != other.StreetNumberFull ||
                _underlyingNameInfos.Length != other._underlyingNameInfos.Length )
            {
                return false;
            }

            for( int i = 0; i < this._underlyingNameInfos.Length; i++ )
            {
                if( !this._underlyingNameInfos[i].Equals( other._underlyingNameInfos[i] ) )
                    return false;
            }

            return true;
		}

        /// <summary>
        /// Combines the parts as hash * 7 + next; skipping an empty location keeps equal objects on
        /// equal hashes, since Equals also requires equal locations.
        /// </summary>
        public override int GetHashCode()
        {
            var streetNumberFull = StreetNumberFull;
            var hash = streetNumberFull == null ? 0 : streetNumberFull.GetHashCode();
		    if( _location != LatLon.Empty )
                hash = hash*7 + _location.GetHashCode();

		    foreach( var nInfo in _underlyingNameInfos )
		    {
                hash = hash*7 + nInfo.GetHashCode();
		    }

		    return hash;
		}
		
		internal static StreetNameDetails EmptyNameDetails
		{
            get { return _emptyNameDetails; }
		}

        /// <summary>
        /// The shared empty instance is created once, as a SingleStreetNameDetails with an empty
        /// name.
        /// </summary>
        static StreetNameDetails()
        {
            _emptyNameDetails = new SingleStreetNameDetails( string.Empty );
        }

        private static StreetNameDetails _emptyNameDetails;

        /// <summary>
        /// Represents a street with one plain name and no location, number or highway names; the
        /// name is returned as is, whatever culture is asked for.
        /// </summary>
        [JSONSerializable]
        [Preserve( AllMembers = true )]
        internal class SingleStreetNameDetails : StreetNameDetails
        {
            [Serialize] private string _name;

            public SingleStreetNameDetails( string name )
            {
                _name = name;
            }

            /// <summary>
            /// Starts with an empty name so that GetHashCode and the other overrides never see
            /// null.
            /// </summary>
            private SingleStreetNameDetails()
            {
                _name = string.Empty;
            }

            public override LatLon Location
            {
                get { return LatLon.Empty; }
            }

            public override string GetConcatenatedNameWithNumber( string culture )
            {
                return _name;
            }

            public override string[] HighwayNames
            {
                get { return new string[0]; }
            }

            public override string PrimaryName
            {
                get { return _name; }
            }

            public override string GetPrimaryNameWithNumber( string culture )
            {
                return _name;
            }

            public override string[] RawNamesArray
            {
                // An empty name yields no raw names, so the empty instance never satisfies the
                // containment checks in NameMatches.
                get { return string.IsNullOrEmpty( _name ) ? new string[0] : new[] { _name }; }
            }

            public override string StreetNumberFull
            {
                get { return null; }
            }

            public override string[] NamesArrayWithDirection
            {
                get { return RawNamesArray; }
            }

            /// <summary>
            /// Compares only the name; a base StreetNameDetails is never equal, because the cast
            /// fails.
            /// </summary>
            public override bool Equals( object obj )
            {
                var other = obj as SingleStreetNameDetails;
                if( other == null )
                    return false;
                return _name == other._name;
            }

            public override int GetHashCode()
            {
                return _name.GetHashCode();
            }
        }
	}
}
