using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The protocol that posts requests to the path service over HTTP.
	/// </summary>
	[Unobfuscated]
	internal class HttpProtocol : IContractionHierarchiesProtocol
	{
		public Uri Uri { get; set; }

		public Client Client { get; set; }

		public string Identifier { get { return Uri == null ? null : Uri.ToString(); } }

		public Dictionary<string, object> ClientProperties { get; set; }

		public ResponseStream SendMessage(TimeSpan timeout, Request request)
		{
			throw new NotImplementedException("issue 8");
		}

		public ResponseStream SendMessage(TimeSpan timeout, Request request, ICancellationStatus cancellationToken)
		{
			throw new NotImplementedException("issue 8");
		}

		public ResponseStream SendMessage(Request request, ICancellationStatus timeoutToken, ICancellationStatus cancellationToken)
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
