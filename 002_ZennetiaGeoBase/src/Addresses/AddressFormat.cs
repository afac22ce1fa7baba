/*
 * Holds one address format in raw form and as field lists for long-line and multi-line output, and
 * pairs an address field with its name and index within a format.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Addresses
{
    internal class AddressFormat
    {
		/// <summary>
		/// AddressFormatGroup.RawFormats exports only this string for each format type.
		/// </summary>
		internal string RawFormat { get; set; }
		public List<string> LongLineFormat { get;  set; }
		public List<List<string>> MultiLineFormat { get;  set; }
    }

    internal class AddressFormatField
    {
        public AddressField AddressField { get; private set; }
        public string FieldName { get; private set; }
        public int FormatIndex { get; private set; }

        public AddressFormatField(AddressField field, string fieldName, int index)
        {
            AddressField = field;
            FieldName = fieldName;
            FormatIndex = index;
        }
    }
}
