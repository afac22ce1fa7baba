using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A name of a street as the map data holds it, and whether the data splits it into its
	/// parts (prefix, type, base name, suffix).
	/// </summary>
	public class NameInformation
	{
		readonly int _file;
		readonly uint _nameId;
		GBMarshalHelper.gb_name_info? _nameInfo;

		public NameInformation(string fullName, int file, uint nameId)
		{
			FullName = fullName;
			_file = file;
			_nameId = nameId;
		}

		public string FullName { get; private set; }

		internal int File { get { return _file; } }

		internal uint NameId { get { return _nameId; } }

		/// <summary>Where the name's parts (prefix, types, suffix, base) lie in it, as the map data says.</summary>
		internal GBMarshalHelper.gb_name_info Nameinfo
		{
			get
			{
				if (_nameInfo == null)
				{
					IntPtr ni = GBInterop.CreateNameInformation(_file, _nameId);
					try
					{
						GBMarshalHelper.gb_name_info info;
						GBInterop.GetMoreNameInformation(ni, out info);
						_nameInfo = info;
					}
					finally
					{
						GBInterop.DeleteNameInformation(ni);
					}
				}
				return _nameInfo.Value;
			}
		}

		/// <summary>True when the map data knows the parts of the name, not only its base.</summary>
		public bool HasDetail
		{
			get { return Nameinfo.hasNameInfo != 0; }
		}

		public override string ToString()
		{
			return FullName;
		}
	}
}
