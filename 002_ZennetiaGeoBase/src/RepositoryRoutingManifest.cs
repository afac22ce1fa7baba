/*
 * Native-layout routing settings: driving side, speed and unit system, eight speed limits, 48
 * speeds and a profile pointer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase {
    /// <summary>
    /// Generated from RepositoryRoutingManifest_gen.h - don't modify manually.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [MakeNativeStruct("RepositoryRoutingManifest_gen.h", "RepositoryRoutingManifest", pack = 8)]
#pragma warning disable 1591
    internal unsafe struct RepositoryRoutingManifest {
        /// <summary>
        /// Pack = 8 and the field order must match the native struct, so fields must not be
        /// reordered.
        /// </summary>
        public Zennetia.GeoBase.Navigation.DrivingSide Side;
        [CustomNativeType("int")]
        public SpeedUnit SpeedUnit;
        [CustomNativeType("int")]
        public Zennetia.GeoBase.Navigation.UnitSystem UnitSystem;
        /// <summary>
        /// The fixed buffer size and SizeConst must agree: 8 here and 48 for Speeds. Fixed buffers
        /// are why the struct is unsafe.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        [CustomNativeArray("double", 8)]
        public fixed double SpeedLimits[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        [CustomNativeArray("double", 48)]
        public fixed double Speeds[48];
        /// <summary>
        /// Raw pointer to a native RoutingProfile, which the struct only holds.
        /// </summary>
        [CustomNativeType("RoutingProfile*")]
        public IntPtr UnmanagedProfile;
    }
}
