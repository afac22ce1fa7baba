using System;
using System.Reflection;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
	public partial class FastRouteMatrixSettings
	{
		/// <summary>
		/// The settings Serialize wrote: each public read-write property the object names is set
		/// from its value; the others keep their defaults.
		/// </summary>
		public static FastRouteMatrixSettings Deserialize(string json)
		{
			var settings = new FastRouteMatrixSettings();
			var values = new JSONObject(json);
			foreach (PropertyInfo property in typeof(FastRouteMatrixSettings).GetProperties())
			{
				if (property.CanRead && property.CanWrite && values.has(property.Name))
					property.SetValue(settings, Convert.ChangeType(values.get<object>(property.Name), property.PropertyType), null);
			}
			return settings;
		}
	}
}
