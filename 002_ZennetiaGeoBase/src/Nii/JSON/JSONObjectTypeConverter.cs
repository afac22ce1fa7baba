/*
 * Lets component-model callers turn a string into a JSONObject by parsing it, and turn a
 * JSONObject back into its compact ToString text; string is the only type accepted in either
 * direction.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Zennetia.GeoBase.Nii.JSON
{
	internal class JSONObjectTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return new JSONObject((string) value);
		}

		/// <summary>
		/// The value is cast to JSONObject and destinationType is not checked, so a value of any
		/// other type throws InvalidCastException.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
		                                 Type destinationType)
		{
			return ((JSONObject) value).ToString();
		}
	}
}
