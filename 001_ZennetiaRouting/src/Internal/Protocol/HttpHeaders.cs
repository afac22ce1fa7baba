/*
 * Constant HTTP header names for requests: the standard user agent and forwarding headers, plus
 * custom ones naming the client, its id, the library version and the use case.
 */
namespace Zennetia.Routing.Internal.Protocol {
	public static class HttpHeaders {
		public const string UserAgent = "User-Agent";

		/// <remarks>http://en.wikipedia.org/wiki/X-Forwarded-For</remarks>
		public const string XForwardedFor = "X-Forwarded-For";

		/// <remarks>http://en.wikipedia.org/wiki/X-Request-Id</remarks>
		public const string XRequestId = "X-Request-Id";

		public const string XClientName = "X-Client-Name";
		public const string XClientId = "X-Client-Id";
		public const string XCRSLibVersion = "X-CRS-Lib-Version";
		public const string XCRSUseCase = "X-CRS-Use-Case";
	}
}
