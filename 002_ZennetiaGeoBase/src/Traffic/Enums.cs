/*
 * Defines the link record, speed interval, direction enum and callbacks that carry traffic data
 * between managed and native code. LinkInfo is filled per link and handed over in batches through
 * TrafficInfoDelegate. Its field order and types must follow the generated native header.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Traffic
{
    [MakeNativeStruct("linkinfo_gen.h", "LinkInfo", new[] {"GeoBase"}, 8)]
    internal struct LinkInfo
    {
        // The declared size of 16 * 4 = 64 bytes holds 16 uint values even though only one field
        // is named; the rest lie in memory right after FixedElementField.
        [UnsafeValueType]
        [StructLayout(LayoutKind.Sequential, Size = 16 * 4)]
        public struct TmcBuffer
        {
            #pragma warning disable
            public uint FixedElementField;
            #pragma warning restore
        }

        public FeatureInfo offset;

        [CustomNativeType("LINKID")]
        public ulong linkId;

        [CustomNativeType("OS_TIME_T")]
        public ulong time;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        [CustomNativeArray("uint", 16)]
        public TmcBuffer tmcs;

        [CustomNativeType("const link_flags*")]
        public IntPtr routeFlagsPtr;

        // NotSpecified is 0, so a LinkInfo that has not been filled carries no direction.
        public TrafficDirectionType direction;

        [CustomNativeType("MapStreet*")]
        public IntPtr streetPtr;

        [CustomNativeType("TimeZone*")]
        public IntPtr timeZonePtr;

        public int trafficSpeedMph;

        public int sourceTrafficSpeedMph;

        public uint linkNo;

        public uint routeFlags;

        public byte category;

        [CustomNativeType("uint32*")]
        public System.IntPtr linkIsMaskPtr;

        public byte trafficPriority;
        public TrafficDirectionType originalHereTrafficDirection;
    }

    [MakeNativeEnum("TrafficDirectionType.h", "TrafficDirectionType", "TrafficDirection_")]
    public enum TrafficDirectionType
    {
        /// <summary>
        /// Default, unspecified.
        /// </summary>
        NotSpecified    = 0,

        /// <summary>
        /// Towards the start of the link (from reference node)
        /// </summary>
        FromRef,

        /// <summary>
        /// Towards the end of the link (to reference node)
        /// </summary>
        ToRef
    }

    /// <summary>
    /// Unmanaged structure for speedinfos
    /// </summary>
    internal struct Times
    {
        public uint startTime;
        public uint endTime;
        public uint speed;
    }

    /// <summary>
    /// linkInfos is an unmanaged pointer and numLinkInfos gives the number of records behind it, so
    /// the handler must read no further than that count.
    /// </summary>
    [DeclareNativeType("TrafficInfoFunc")]
    internal delegate void TrafficInfoDelegate(IntPtr linkInfos, Int32 numLinkInfos);

    /// <summary>
    /// Takes an input stream and returns a stream, which lets a handler wrap or replace the data
    /// before it is read.
    /// </summary>
    public delegate Stream HandleDataDelegate(Stream input);
}
