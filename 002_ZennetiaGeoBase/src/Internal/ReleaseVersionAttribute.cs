using System;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>Marks an assembly built for release; Settings.IsRelease looks for it.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	class ReleaseVersionAttribute : Attribute
	{
	}
}
