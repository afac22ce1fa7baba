using System;

namespace Zennetia.GeoBase.Authentication
{
	/// <summary>
	/// What an auth token grants: a user, the client addresses it may come from, and when it stops
	/// being valid.
	/// </summary>
	class Auth
	{
		public readonly ulong UserId;
		public readonly IPRange Range;
		public readonly DateTime Expiry;

		public Auth(ulong userId, IPRange range, DateTime expiry)
		{
			UserId = userId;
			Range = range;
			Expiry = expiry;
		}
	}
}
