/*
 * Reads IAttributeValue[] members from either of two JSON shapes into an array of
 * TdeAttributeValue, and refuses to write. An array is read element by element as
 * TdeAttributeValue objects. An object is treated as a name-to-value map, where each property
 * becomes a value whose Attribute is built from 0, the property name and AttributeDataType.Number,
 * and whose Value is the property's text. JSON null gives an empty array, and any other token
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class TdeAttributeValueConverter : JsonConverter
    {
        public TdeAttributeValueConverter() 
        {
        }

        #region Implementation of IAttributeValueJsonConverter specifics
        public override bool CanConvert(Type objectType) 
        { 
            return objectType == typeof(IAttributeValue[]); 
        }
        #endregion // Implementation of IAttributeValueJsonConverter specifics


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing always throws, so this converter only serves read paths.
            throw new NotSupportedException("Writing attribute values is not supported.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (objectType != typeof (IAttributeValue[]))
            {
                throw new JsonSerializationException("Could not convert invalid type");
            }
            var output = serializer.Deserialize(reader);
            var convertedoutput = new List<TdeAttributeValue>();
            if (output is JArray)
            {
                var array = output as JArray;
                if (array != null)
                    // The HTML layer passes attribs as an array of TdeAttributeValues with Values as strings and an AttributeDefinition
                    foreach (JObject item in array)
                    {
                        // Each array element must be a JSON object, since the loop casts every
                        // element to JObject.
                        convertedoutput.Add(item.ToObject<TdeAttributeValue>());
                    }
            }
            else if (output is JObject)
            {
                // The Android layer passes a JSON dictionary with a string name and a string value, so we need to pack this into a TdeAttributeValue
                var array = (JObject) output;
                foreach (var item in array.Properties())
                {
                    // Example: {"color":"red","size":3} gives two values, color with "red" and
                    // size with "3"; a non-string value keeps its JSON text.
                    convertedoutput.Add(new TdeAttributeValue()
                    {
                        Attribute = new Models.Attribute(0, item.Name, AttributeDataType.Number),
                        Value = item.Value.ToString()
                    });
                }
            }
            else if (output != null)
            {
                throw new JsonSerializationException("Could not convert invalid attribute values");
            }
            return convertedoutput.ToArray();
        }
    }
}
