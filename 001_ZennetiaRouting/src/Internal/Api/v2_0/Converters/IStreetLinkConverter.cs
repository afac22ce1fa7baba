/*
 * Reads JSON declared only as the IStreetLink interface by choosing a concrete street-link type
 * from the object's shape. Writing through the interface is refused, so output always goes through
 * a concrete link type.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class IStreetLinkConverter : TypeInfererConverter<IStreetLink>
    {
        private const string PointsJsonName = "StreetLinkPts";
        private const string TimeJsonName = "Time";

        /// <summary>
        /// Claims any object that holds both StreetLinkPts and Time. ReadJson then tells the bare
        /// two-property form apart from richer ones.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsAllOf(PointsJsonName, TimeJsonName);

        public override IStreetLink ReadJson(JsonReader reader, Type objectType, IStreetLink existingValue,
            JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);
            ValidateRequiredProperties(json, PointsJsonName);
            // Only StreetLinkPts is validated, so the property count alone decides the type. For
            // example, {StreetLinkPts, Time} gives a PointsOnlyStreetLink, and the same object
            // with a third property gives a StreetLink.
            if (json.PropertyNames().Count() == 2)
                return json.ToObject<PointsOnlyStreetLink>(serializer);
            return json.ToObject<StreetLink>(serializer);
        }

        public override void WriteJson(JsonWriter writer, IStreetLink value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Interface cannot be Written to JSON.");
        }
    }
}
