/*
 * Reads a LatLon from either a JSON object or a comma-separated string, and writes it as an object
 * with lat and lon rounded to six decimals and with z only when nonzero. ReadJson first lets the
 * serializer build a generic value, then InternalReadJson, which the intersection subclass reuses,
 * handles whichever form arrived. For objects it prefers lowercase keys, falls back to capitalised
 * ones and then to LatLon.Empty, and accepts either numbers or strings that begin with a number.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Serialization
{
    internal class LatLonConverter : JsonConverter
    {
        /// <summary>
        /// Invariant culture makes '.' the decimal separator whatever the machine locale is.
        /// </summary>
        static Func<string, double> parseDouble = value => double.Parse(value, CultureInfo.InvariantCulture);

        public LatLonConverter() { }

		#region Helper classes

		/// <summary>
		/// Output-only shape; Json.NET's ShouldSerialize naming convention drops the z property
		/// when ZLevel is 0.
		/// </summary>
		private class LatLonSurrogate
		{
			private const int LAT_LON_DP = 6;

			public LatLonSurrogate(LatLon latlon) { LatLon = latlon; }
			/// <summary>
			/// Example: 51.50735139 is written as 51.507351.
			/// </summary>
			[JsonProperty("lat")] public double Lat { get { return Math.Round(LatLon.Lat, LAT_LON_DP); } }
			[JsonProperty("lon")] public double Lon { get { return Math.Round(LatLon.Lon, LAT_LON_DP); } }
			[JsonProperty("z")] public uint Z { get { return LatLon.ZLevel; } }
			// Don't want to serialize ZLevel if it is 0
			public bool ShouldSerializeZ() { return LatLon.ZLevel != 0; }
			private LatLon LatLon { get; set; }
		}

		#endregion // Helper classes

		#region Implementation of ILatLonJsonConverter specifics

        public override bool CanConvert(Type objectType) { return objectType == typeof(LatLon) || objectType == typeof(LatLon?); }

        #endregion // Implementation of ILatLonJsonConverter specifics

        /// <summary>
        /// Returns null when the key is missing or holds neither a number nor a string. For a
        /// string it parses the leading run of minus, dot and digit characters, so "12.5abc" gives
        /// 12.5.
        /// </summary>
        private double? GetAngleFromJObject(JObject deserialized, string key)
        {
			JToken token = deserialized[key];
			if (token != null)
			{
				if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
				{
					return (double)token;
				}
				else if (token.Type == JTokenType.String)
				{
					var reg = new Regex(@"[-.0-9]*");
					var match = reg.Match((string)token);
					var str = match.Captures[0].Value;
					return double.Parse(str, CultureInfo.InvariantCulture);
				}
			}
			return null;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType != typeof(LatLon) && objectType != typeof(Nullable<LatLon>))
            {
                throw new JsonSerializationException("Could not convert invalid type");
            }

			Debug.Assert(objectType == typeof(LatLon) || objectType == typeof(Nullable<LatLon>));
            // Deserializing without a target type gives a JObject for an object token and a string
            // for a string token, which are the two forms InternalReadJson handles.
            var output = serializer.Deserialize(reader);
			return InternalReadJson(output);
        }


		protected object InternalReadJson(object deserialized)
		{
			double lat, lon;
			uint? zLevel = null;

			// Have to deserialize something of a different type
			if (deserialized is JObject)
			{
				JObject temp = (JObject)deserialized;
				var latProp = GetAngleFromJObject(temp, "lat");
				// The lowercase key wins, so {"Lat": 10, "lat": 20} gives 20; when both keys are
				// missing, LatLon.Empty's latitude is used.
				lat = latProp.HasValue ? latProp.Value : GetAngleFromJObject(temp, "Lat") ?? LatLon.Empty.Lat;

				var lonProp = GetAngleFromJObject(temp, "lon");
				lon = lonProp.HasValue ? lonProp.Value : GetAngleFromJObject(temp, "Lon") ?? LatLon.Empty.Lon;

				// A missing z gives null, which selects the two-argument constructor below.
				zLevel = (uint?)temp["z"];
			}
			else if (deserialized is string)
			{
				// Example: "52.1,4.3,2" gives latitude 52.1, longitude 4.3 and z level 2; the
				// empty entries from doubled commas are dropped.
				var latLon = ((string)deserialized).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(parseDouble).ToArray();
				lat = latLon[0];
				lon = latLon[1];
				if (latLon.Length > 2)
				{
					zLevel = (uint)latLon[2];
				}
			}
			else throw new JsonSerializationException("Could not convert invalid latlon");

			return (zLevel == null) ? new LatLon(lat, lon) : new LatLon(lat, lon, (uint)zLevel);
		}

        /// <summary>
        /// Rounding happens only on output, so a read-then-write round trip loses any digits past
        /// six decimals.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var inLatLon = (LatLon)value;
            var latlonSurrogate = new LatLonSurrogate(inLatLon);
            serializer.Serialize(writer, latlonSurrogate);
        }
    }
}
