/*
 * Exposes a settable host name and port for a contraction hierarchy server.
 */
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Routing
{
	interface ICHConfigurable
	{
		string ContractionHierarchyServerHostName
		{
			get;
			set;
		}
		int ContractionHierarchyServerPort
		{
			get;
			set;
		}
	}
}
