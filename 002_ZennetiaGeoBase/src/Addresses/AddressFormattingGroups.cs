/*
 * Named formatting groups keyed by enum: one maps unit types to display strings, the other maps
 * format types to AddressFormat entries. Each offers an indexer for lookups and edits, and a
 * serialized property that rebuilds its map with enum names as string keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Addresses
{
    [Unobfuscated][JSONSerializable]
    internal class UnitNameGroup : FormattingGroup
    {
        /// <summary>
        /// The constructor keeps the passed dictionary itself, so the indexer setter also changes
        /// the caller's dictionary.
        /// </summary>
        Dictionary<UnitType, string> _unitTypes;

        public UnitNameGroup(string name, Dictionary<UnitType, string> unitTypes)
            : base(name)
        {
            _unitTypes = unitTypes;
        }

        /// <summary>
        /// Reading a type missing from the map throws KeyNotFoundException, which
        /// AddressUnit.ToLocalizedString would surface.
        /// </summary>
        public string this[UnitType type]
        {
            get
            {
                return _unitTypes[type];
            }
            set
            {
                _unitTypes[type] = value;
            }
        }

        [Serialize]
        internal Dictionary<string, string> UnitNames
        {
            get
            {
                // A new dictionary is built on every read, so edits to it never reach the group;
                // for example, UnitType.Unit becomes the key "Unit".
                var result = new Dictionary<string, string>();
                foreach (var type in _unitTypes.Keys)
                {
                    result[Enum.GetName(typeof(UnitType), type)] = _unitTypes[type];
                }
                return result;
            }
        }
    }

    [Unobfuscated][JSONSerializable]
    internal class AddressFormatGroup : FormattingGroup
    {
        Dictionary<AddressFormatType, AddressFormat> _formats;

        /// <summary>
        /// Starts with an empty map so formats can be added one at a time through the indexer
        /// setter.
        /// </summary>
        internal AddressFormatGroup()
        {
            _formats = new Dictionary<AddressFormatType, AddressFormat>();
        }

        public AddressFormatGroup(string name, Dictionary<AddressFormatType, AddressFormat> formats)
            : base(name)
        {
            _formats = formats;
        }

        public AddressFormatGroup(string name, Dictionary<AddressFormatType, AddressFormat> formats, IEnumerable<Country> countries, IEnumerable<string> cultures)
            : base(name, countries, cultures)
        {
            _formats = formats;
        }

        internal AddressFormat this[AddressFormatType type]
        {
            get
            {
                return _formats[type];
            }
            set
            {
                _formats[type] = value;
            }
        }

        [Serialize]
        internal Dictionary<string, string> RawFormats
        {
            get
            {
                var result = new Dictionary<string, string>();
                foreach (var type in _formats.Keys)
                {
                    // The long-line and multi-line lists are not exported.
                    result[Enum.GetName(typeof(AddressFormatType), type)] = _formats[type].RawFormat;
                }
                return result;
            }
        }
    }
}
