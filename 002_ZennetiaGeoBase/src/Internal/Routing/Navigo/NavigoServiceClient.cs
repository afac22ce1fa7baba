using System;

namespace Zennetia.GeoBase.Internal.Routing.Navigo
{
	/// <summary>
	/// Sends requests to a Navigo routing service at its address.
	/// </summary>
	internal class NavigoServiceClient
	{
		readonly Uri _uri;

		public NavigoServiceClient(Uri uri)
		{
			_uri = uri;
		}

		/// <summary>Sends the request and hands the reply to it.</summary>
		public void PerformRequest(INavigoRequest request)
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
