using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The protocol behind a "::mock::path" server: every request is answered with the content of
	/// the file at Path.
	/// </summary>
	[Unobfuscated]
	internal class MockClientProtocol : IContractionHierarchiesProtocol
	{
		public string Path { get; set; }

		public Client Client { get; set; }

		public string Identifier { get { return "::mock::" + Path; } }

		public Dictionary<string, object> ClientProperties { get; set; }

		public ResponseStream SendMessage(TimeSpan timeout, Request request)
		{
			return new ResponseStream(File.OpenRead(Path));
		}

		public ResponseStream SendMessage(TimeSpan timeout, Request request, ICancellationStatus cancellationToken)
		{
			return SendMessage(timeout, request);
		}

		public ResponseStream SendMessage(Request request, ICancellationStatus timeoutToken, ICancellationStatus cancellationToken)
		{
			return SendMessage(TimeSpan.MaxValue, request);
		}
	}
}
