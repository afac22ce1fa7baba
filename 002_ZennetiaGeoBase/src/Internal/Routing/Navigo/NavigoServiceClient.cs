using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace Zennetia.GeoBase.Internal.Routing.Navigo
{
	/// <summary>
	/// Sends requests to a Navigo routing service at its address.
	/// </summary>
	internal class NavigoServiceClient
	{
		static readonly HttpClient __http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		readonly Uri _uri;

		public NavigoServiceClient(Uri uri)
		{
			_uri = uri;
		}

		/// <summary>
		/// Sends the request and hands the reply to it: posts what the request writes to the
		/// service's address and hands it the reply's body whatever its status (the service writes
		/// its errors into the reply). A positive Timeout of the request, in milliseconds, bounds
		/// the wait.
		/// </summary>
		public void PerformRequest(INavigoRequest request)
		{
			using (var body = new MemoryStream())
			using (var cancel = new CancellationTokenSource())
			{
				request.WriteToStream(body);
				if (request.Timeout > 0)
					cancel.CancelAfter(request.Timeout);
				var message = new HttpRequestMessage(HttpMethod.Post, _uri) { Content = new ByteArrayContent(body.ToArray()) };
				using (var reply = __http.Send(message, cancel.Token))
				using (var stream = reply.Content.ReadAsStream())
					request.ProcessResponseStream(stream);
			}
		}
	}
}
