using System;

namespace Zennetia.Navigation.Util
{
    public static class DateTimeHelper
    {
        /// <summary>1970-01-01 00:00 UTC.</summary>
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The fractional second is cut off by the cast. A value of Unspecified kind is taken as
        /// local time by ToUniversalTime.
        /// </summary>
        public static long ToUnixTimeSeconds(DateTime dateTime) => (long)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
    }
}
