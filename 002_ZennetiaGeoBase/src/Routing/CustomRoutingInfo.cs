/*
 * Holds the data for one routing link as it was passed to the constructor: endpoints, length, id
 * and cumulative cost, plus raw native flag handles, a link number, a timestamp and a timezone id.
 * Flags, LastFlags, Timezone, Time and ExtraData are each built on first read and cached in their
 * matching field, so the raw values only become objects when a caller asks for them. The flag and
 * timezone lookups use the file index taken from the stored FeatureInfo, and the extra-data lookup
 * passes that FeatureInfo whole.
 */
using System;
namespace Zennetia.GeoBase.Routing
{
    public class CustomRoutingInfo
    {
        private uint m_linkno;
        /// <summary>
        /// Gives the file index used by the flag and timezone lookups, and is passed whole with
        /// m_linkno to the native extra-data call.
        /// </summary>
        private readonly FeatureInfo m_fileOffset;

        private IntPtr m_flags;
        private IntPtr m_lastflags;
        private RouteFlag m_routeFlag;
        private RouteFlag m_lastRouteFlag;
        private long m_ctime;
        private DateTime m_time;
        private int m_timezoneId;
        /// <summary>
        /// This separate flag is needed because the looked-up timezone may be null, so m_timezone
        /// alone cannot tell "not looked up yet" apart from "no timezone".
        /// </summary>
        private bool m_timezoneSet;
        private Nullable<TimeZone> m_timezone;
        private Nullable<LinkExtraData> m_extraData;

        private int File
        {
            get { return (int)m_fileOffset.file; }
        }

        public LatLon Start { get; private set; }
        public LatLon End { get; private set; }

        public float Length { get; private set; }

        public ulong LinkId { get; private set; }

        public LinkCost CumulativeCost { get; private set; }

        public RouteFlag Flags
        {
            get
            {
                if (m_routeFlag == null)
                {
                    // The raw flags handle is wrapped only once, so later reads return the same
                    // RouteFlag instance.
                    m_routeFlag = new RouteFlag(File, m_flags, 0);
                }
                return m_routeFlag;
            }
        }
        public RouteFlag LastFlags
        {
            get
            {
                if (m_lastRouteFlag == null)
                {
                    m_lastRouteFlag = new RouteFlag(File, m_lastflags, 0);
                }
                return m_lastRouteFlag;
            }
        }
        public Nullable<TimeZone> Timezone
        {
            get
            {
                if (!m_timezoneSet)
                {
                    m_timezone = TimeZone.GetTimeZone(File, m_timezoneId);
                    m_timezoneSet = true;
                }
                return m_timezone;
            }
        }

        public DateTime Time
        {
            get
            {
                if (m_time == DateTime.MinValue)
                {
                    // m_ctime is read as seconds since the Unix epoch in UTC, so 86400 gives
                    // 1970-01-02 00:00 UTC. MinValue is set by the constructor to mark the value
                    // as not yet computed.
                    m_time = (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(m_ctime);
                }

                return m_time;

            }
        }

        public LinkExtraData ExtraData
        {
            get
            {
                // Unlike Timezone, HasValue can serve as the cache marker here, because a value is
                // always stored after the interop call.
                if (!m_extraData.HasValue)
                {
                    LinkExtraData data;
                    GBInterop.GetLinkExtraData(
                        m_fileOffset,
                        m_linkno,
                        out data);
                    m_extraData = data;
                }
                return m_extraData.Value;
            }
        }

        internal CustomRoutingInfo(LatLon start,
                 LatLon end,
                 float length,
                 IntPtr flags,
                 IntPtr lastflags,
                 ulong linkid,
                 LinkCost cumulativeCost,
                 FeatureInfo fileOffset,
                 uint linkno,
                 long ctime,
                 int timezone)
        {
            Start = start;
            End = end;
            Length = length;
            LinkId = linkid;
            CumulativeCost = cumulativeCost;
            m_linkno = linkno;
            m_flags = flags;
            m_lastflags = lastflags;
            m_fileOffset = fileOffset;

            m_ctime = ctime;
            m_timezoneId = timezone;

            m_timezoneSet = false;
            m_time = DateTime.MinValue;

            m_routeFlag = null;
            m_lastRouteFlag = null;
        }
    }
}
