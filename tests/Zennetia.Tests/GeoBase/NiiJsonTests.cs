using System;
using System.Collections.Generic;
using Xunit;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.Tests.GeoBase
{
	public class NiiJsonTests
	{
		[Fact]
		public void JSONObject_ReadsAndWritesBackStandardJson()
		{
			// The shape V2Encoding reads from the path service: nested objects, arrays, numbers.
			var json = new JSONObject("{\"Routes\":[{\"Id\":\"r1\",\"TotalDistance\":1200,\"Legs\":[{\"Path\":[{\"Lat\":43.65,\"Lon\":-79.38}]}]}]," +
			                          "\"Note\":\"a \\\"quoted\\\" \\u00e9\\n\",\"Missing\":null}");

			// The path service's nesting is read by chaining typed getters; each level must be
			// asked for as the type it holds.
			var route = json.get<JSONArray>("Routes").getJSONObject(0);
			Assert.Equal("r1", route.get<string>("Id"));
			Assert.Equal(1200u, route.get<uint>("TotalDistance"));
			var point = route.get<JSONArray>("Legs").getJSONObject(0).get<JSONArray>("Path").getJSONObject(0);
			Assert.Equal(-79.38, point.get<double>("Lon"));
			Assert.Equal("a \"quoted\" \u00e9\n", json.get<string>("Note"));
			// A JSON null is kept as the key with JSONObject.NULL as its value, so has() is true
			// for it. An absent key makes has() false and get<T>() throw.
			Assert.True(json.has("Missing") && JSONObject.NULL.Equals(json["Missing"]));
			Assert.False(json.has("Error"));
			Assert.Throws<KeyNotFoundException>(() => json.get<string>("Error"));

			Assert.Equal("{\"Routes\":[{\"Id\":\"r1\",\"TotalDistance\":1200,\"Legs\":[{\"Path\":[{\"Lat\":43.65,\"Lon\":-79.38}]}]}]," +
			             "\"Note\":\"a \\\"quoted\\\" \u00e9\\n\",\"Missing\":null}", json.ToString());
			Assert.Equal(json.ToString(), new JSONObject(json.getDictionary()).ToString());
		}

		[Fact]
		public void JSONObject_MalformedTextThrows()
		{
			Assert.Throws<FormatException>(() => new JSONObject("{\"a\":1,"));
			Assert.Throws<FormatException>(() => new JSONObject("{\"a\" 1}"));
			// Only an object is accepted at the top level, so an array text throws as well.
			Assert.Throws<FormatException>(() => new JSONObject("[1,2]"));
		}
	}
}
