/*
 * Backend contract: its server list, a router, a history fitter and debugging info per request id.
 */
using System.Collections.Generic;

using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
	public interface IBackend
	{
		IEnumerable<string> Servers { get; }
		IRouter Router { get; }
		IHistoryFitter HistoryFitter { get; }

		string GetDebuggingInfo(string requestId);
	}
}
