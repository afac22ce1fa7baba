using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// The requests of one session (a geocoder, a search): each request takes a token, and
	/// Cancel cancels every token the session has handed out.
	/// </summary>
	internal class RequestContext
	{
		/// <summary>Tells a request whether it was cancelled.</summary>
		internal class Token
		{
			volatile bool _cancelled;

			public bool Cancelled
			{
				get { return _cancelled; }
			}

			internal void Cancel()
			{
				_cancelled = true;
			}
		}

		readonly List<Token> _tokens = new List<Token>();

		/// <summary>A token for a new request of this session.</summary>
		public Token StartRequest()
		{
			var token = new Token();
			lock (_tokens)
				_tokens.Add(token);
			return token;
		}

		/// <summary>Cancels every request started so far; later requests are not affected.</summary>
		public void Cancel()
		{
			lock (_tokens)
			{
				foreach (var token in _tokens)
					token.Cancel();
				_tokens.Clear();
			}
		}
	}
}
