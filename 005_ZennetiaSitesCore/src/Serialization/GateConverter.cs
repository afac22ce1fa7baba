/*
 * Handles IGate data as an array that is always empty. Incoming gate tokens are discarded and
 * replaced with an empty Gate array, and output is always the raw text [], whatever value is
 * passed in.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
	internal class GateConverter : AbstractInterfaceConverter<IGate, Gate> 
	{
		private const string emptyArray = "[]";

		public GateConverter() { }

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) 
		{
			// The incoming tokens are skipped here.
			reader.Skip();
			return new Gate[0];
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) 
		{
			using(var stringWriter = new StringWriter())
			{
				writer.WriteRawValue(emptyArray);
			}
		}
	}
}
