using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The protocol that posts requests to the path service over HTTP.
	/// </summary>
	[Unobfuscated]
	internal class HttpProtocol : IContractionHierarchiesProtocol
	{
		static readonly HttpClient __http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		public Uri Uri { get; set; }

		public Client Client { get; set; }

		public string Identifier { get { return Uri == null ? null : Uri.ToString(); } }

		public Dictionary<string, object> ClientProperties { get; set; }

		public ResponseStream SendMessage(TimeSpan timeout, Request request)
		{
			return SendMessage(timeout, request, null);
		}

		public ResponseStream SendMessage(TimeSpan timeout, Request request, ICancellationStatus cancellationToken)
		{
			return Send(request, timeout, cancellationToken, null);
		}

		public ResponseStream SendMessage(Request request, ICancellationStatus timeoutToken, ICancellationStatus cancellationToken)
		{
			return Send(request, TimeSpan.MaxValue, cancellationToken, timeoutToken);
		}

		/// <summary>
		/// Posts the request's JSON to Uri and hands back the reply's body, whatever its status
		/// (the service writes its errors into the JSON). Gives up when the timeout passes or
		/// either status asks it to.
		/// </summary>
		ResponseStream Send(Request request, TimeSpan timeout, ICancellationStatus cancellation, ICancellationStatus timeoutStatus)
		{
			using (var cancel = new CancellationTokenSource())
			{
				if (timeout != TimeSpan.MaxValue)
					cancel.CancelAfter(timeout);
				var content = new StringContent(request.ToJson().ToString(), Encoding.UTF8, "application/json");
				var reply = __http.PostAsync(Uri, content, cancel.Token);
				while (!((IAsyncResult)reply).AsyncWaitHandle.WaitOne(50))
					if ((cancellation != null && cancellation.IsCancellationRequested) || (timeoutStatus != null && timeoutStatus.IsCancellationRequested))
						cancel.Cancel();
				return new ResponseStream(reply.GetAwaiter().GetResult().Content.ReadAsStream());
			}
		}
	}
}
