using System;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Represents the current GPS fix type.
    /// </summary>
    public enum GpsFixType
    {
        /// <summary>
        /// No fix is available and no position is known.
        /// </summary>
        FixNone = 0,
        /// <summary>
        /// Two dimensional fix.
        /// </summary>
        FixType2d = 1,
        /// <summary>
        /// Three dimensional fix.
        /// </summary>
        FixType3d = 2,
    }

    /// <summary>
    /// Flags for controlling the current GPS data quality validity constraints. These can be
    /// combined using a bitwise operator and passed into the gps.
    /// </summary>
    [Flags]
    public enum GpsQualityIndicators
    {
        /// <summary>
        /// No validity contraints should be enforced.
        /// </summary>
        None = 0,
        /// <summary>
        /// A minimum number of satellites should be required.
        /// </summary>
        NumSats = 1 << 0,
        /// <summary>
        /// The fix mode should be specified. For example setting GpsQualityIndicators.Mode and GpsFixType.FixType3d 
        /// would ensure that a valid 3d fix was available before returning the position.
        /// </summary>
        Mode = 1 << 1,
        /// <summary>
        /// The Horizontal Dilution of Precision.
        /// </summary>
        hdop = 1 << 2,
        /// <summary>
        /// The Position Dilution of Precision.
        /// </summary>
        pdop = 1 << 3,
        /// <summary>
        /// The Vertical Dilution of Precision.
        /// </summary>
        vdop = 1 << 4,
    }

    /// <summary>
    /// Power states of a GPS service. Off through Uninitialized take the implicit values 0 to 5,
    /// and Unknown is pinned to -1 so it stays outside that run.
    /// </summary>
    enum GpsServiceState
    {
        Off, On, StartingUp, ShuttingDown, Unloading, Uninitialized, Unknown = -1
    }

    /// <summary>
    /// Sequential layout keeps the declared field order in memory, so reordering, inserting or
    /// retyping a field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct GPS_POSITION
    {
        /// <summary>
        /// Version and size head the block so a receiver can check which layout it was handed.
        /// </summary>
        public UInt32 dwVersion;
        public UInt32 dwSize;
        public UInt32 dwValidFields;
        public UInt32 dwFlags;

        /// <summary>
        /// SYSTEMTIME is embedded by value, so its 16 bytes sit inline here and not behind a
        /// pointer.
        /// </summary>
        public SYSTEMTIME stUTCTime;
        public double dblLatitude;
        public double dblLongitude;
        public float flSpeed;
        public float flHeading;
        public double dblMagneticVariation;
        public float flAltitudeWRTSeaLevel;
        public float flAltitudeWRTEllipsoid;

        public GPS_FIX_QUALITY FixQuality;
        public GPS_FIX_TYPE FixType;
        public GPS_FIX_SELECTION SelectionType;

        public float flPositionDilutionOfPrecision;
        public float flHorizontalDilutionOfPrecision;
        public float flVerticalDilutionOfPrecision;

        public UInt32 dwSatelliteCount;
        /// <summary>
        /// Each list has twelve numbered fields, 1 to 12. Keep every list at twelve so the lists
        /// that follow stay at their offsets.
        /// </summary>
        public UInt32 rgdwSatellitesUsedPRNs1;
        public UInt32 rgdwSatellitesUsedPRNs2;
        public UInt32 rgdwSatellitesUsedPRNs3;
        public UInt32 rgdwSatellitesUsedPRNs4;
        public UInt32 rgdwSatellitesUsedPRNs5;
        public UInt32 rgdwSatellitesUsedPRNs6;
        public UInt32 rgdwSatellitesUsedPRNs7;
        public UInt32 rgdwSatellitesUsedPRNs8;
        public UInt32 rgdwSatellitesUsedPRNs9;
        public UInt32 rgdwSatellitesUsedPRNs10;
        public UInt32 rgdwSatellitesUsedPRNs11;
        public UInt32 rgdwSatellitesUsedPRNs12;
        /// <summary>
        /// The in-view lists for PRNs, elevation, azimuth and signal-to-noise follow in that order,
        /// twelve entries each.
        /// </summary>
        public UInt32 dwSatellitesInView;
        public UInt32 rgdwSatellitesInViewPRNs1;
        public UInt32 rgdwSatellitesInViewPRNs2;
        public UInt32 rgdwSatellitesInViewPRNs3;
        private UInt32 rgdwSatellitesInViewPRNs4;
        public UInt32 rgdwSatellitesInViewPRNs5;
        public UInt32 rgdwSatellitesInViewPRNs6;
        public UInt32 rgdwSatellitesInViewPRNs7;
        public UInt32 rgdwSatellitesInViewPRNs8;
        public UInt32 rgdwSatellitesInViewPRNs9;
        public UInt32 rgdwSatellitesInViewPRNs10;
        public UInt32 rgdwSatellitesInViewPRNs11;
        public UInt32 rgdwSatellitesInViewPRNs12;
        public UInt32 rgdwSatellitesInViewElevation1;
        public UInt32 rgdwSatellitesInViewElevation2;
        public UInt32 rgdwSatellitesInViewElevation3;
        public UInt32 rgdwSatellitesInViewElevation4;
        private UInt32 rgdwSatellitesInViewElevation5;
        private UInt32 rgdwSatellitesInViewElevation6;
        private UInt32 rgdwSatellitesInViewElevation7;
        private UInt32 rgdwSatellitesInViewElevation8;
        private UInt32 rgdwSatellitesInViewElevation9;
        private UInt32 rgdwSatellitesInViewElevation10;
        private UInt32 rgdwSatellitesInViewElevation11;
        private UInt32 rgdwSatellitesInViewElevation12;
        private UInt32 rgdwSatellitesInViewAzimuth1;
        private UInt32 rgdwSatellitesInViewAzimuth2;
        private UInt32 rgdwSatellitesInViewAzimuth3;
        private UInt32 rgdwSatellitesInViewAzimuth4;
        private UInt32 rgdwSatellitesInViewAzimuth5;
        private UInt32 rgdwSatellitesInViewAzimuth6;
        private UInt32 rgdwSatellitesInViewAzimuth7;
        private UInt32 rgdwSatellitesInViewAzimuth8;
        private UInt32 rgdwSatellitesInViewAzimuth9;
        private UInt32 rgdwSatellitesInViewAzimuth10;
        private UInt32 rgdwSatellitesInViewAzimuth11;
        private UInt32 rgdwSatellitesInViewAzimuth12;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio1;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio2;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio3;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio4;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio5;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio6;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio7;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio8;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio9;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio10;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio11;
        private UInt32 rgdwSatellitesInViewSignalToNoiseRatio12;
    }

    /// <summary>
    /// Eight ushort fields make a 16-byte block, in the order year, month, day of week, day, hour,
    /// minute, second, millisecond.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}
