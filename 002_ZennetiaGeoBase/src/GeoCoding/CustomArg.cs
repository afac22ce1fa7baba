/*
 * Holds one serializable argument description (name, description, requirement flag and type);
 * CloneArgWithName returns a shallow copy that differs only in name.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
	[JSONSerializable]
	public class CustomArg
	{
		[Serialize]
		public string Name { get; set; }
		[Serialize]
		public string Description { get; set; }
		[Serialize]
		public bool IsRequired { get; set; }
		[Serialize]
		public Type Type { get; set; }

		internal CustomArg CloneArgWithName(string name)
		{
			CustomArg arg = (CustomArg)this.MemberwiseClone();
			arg.Name = name;
			return arg;
		}
	}
}
