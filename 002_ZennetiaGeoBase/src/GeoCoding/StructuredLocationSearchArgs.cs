/*
 * Structured address fields for a location search, each optional, on top of the shared search
 * settings.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding {
    [JSONSerializable]
	public class StructuredLocationSearchArgs : LocationSearchBaseArgs
	{
		[Serialize, OptionalMember]
		public string Units { get; set; }

		[Serialize, OptionalMember]
		public string StreetNumber { get; set; }

		[Serialize, OptionalMember]
		public string CrossStreet { get; set; }

		[Serialize, OptionalMember]
		public string StreetName { get; set; }

		[Serialize, OptionalMember]
		public string[] Subregions { get; set; }

        [Serialize, OptionalMember]
        public string[] Regions { get; set; }

        [Serialize, OptionalMember]
        public string Postcode { get; set; }

	    /// <summary>
	    /// Lists only non-empty fields, in declaration order: StreetNumber "12" and StreetName
	    /// "Main" give "[StreetNumber: 12, StreetName: Main]", and no fields give "[]".
	    /// </summary>
	    public override string ToString()
		{
			var argParts = new List<string>();
			if(!string.IsNullOrEmpty(Units))
			argParts.Add("Units: " + Units);
			if(!string.IsNullOrEmpty(StreetNumber))
			argParts.Add("StreetNumber: " + StreetNumber);
			if(!string.IsNullOrEmpty(CrossStreet))
			argParts.Add("CrossStreet: " + CrossStreet);
			if(!string.IsNullOrEmpty(StreetName))
			argParts.Add("StreetName: " + StreetName);
			// Array fields are joined with spaces, and null or empty arrays are skipped just like
			// empty strings.
			if(!ArrayUtils.IsNullOrEmpty(Subregions))
			argParts.Add("Subregions: " + string.Join(" ", Subregions));
			if(!ArrayUtils.IsNullOrEmpty(Regions))
			argParts.Add("Regions: " + string.Join(" ", Regions));
			if(!string.IsNullOrEmpty(Postcode))
			argParts.Add("Postcode: " + Postcode);
			return "[" + string.Join(", ", argParts.ToArray()) + "]";
		}
	}
}
