/*
 * Forwards managed routing calls to native entry points in libgeobase.so, with one private extern
 * declaration and one internal wrapper for each. Every wrapper follows the same order. It first
 * checks Settings.LoadError and throws that stored exception instead of entering native code.
 * Otherwise it calls the extern, passes the native status code and message pointer to
 * Error.HandleError, and then returns any result. The static constructor runs
 * GBInterop.EnsureInitialized before any member is first used. Native objects such as routers,
 * strategies, profiles, behaviors and link edit databases cross as opaque IntPtr handles that
 * callers create, pass back and release through the matching wrappers here.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Routing.LinkEdit;
using Zennetia.GeoBase.Traffic;


namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Holds only static bindings; with no access modifier at namespace level the class is
	/// internal, so these wrappers are reachable only from inside this assembly.
	/// </summary>
	[InteropClass]
	class RoutingInterop
	{
		/// <summary>
		/// Shared library name used by every DllImport below; the runtime binds each extern lazily
		/// on its first call, so a missing library is only noticed when some wrapper first reaches
		/// its extern.
		/// </summary>
		private const string pinvokeDll = "libgeobase.so";

		/// <summary>
		/// A static constructor runs once, before the first access to any static member, so
		/// EnsureInitialized has finished before any wrapper reads Settings.LoadError or calls
		/// native code; if it throws, later uses of the class fail with
		/// TypeInitializationException.
		/// </summary>
		static RoutingInterop ()
		{
			GBInterop.EnsureInitialized ();
		}

		#region RoutingInterop

		/// <summary>
		/// The native side reports its status through delegateError and a message pointer through
		/// delegateErrorMessage; both are out, so callers pass uninitialized locals and read them
		/// only after the call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern int _interop_RoutingGetNumVirtuals ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// This attribute lets the catch below observe AccessViolationException on .NET Framework,
		/// where corrupted-state exceptions are otherwise not delivered to managed handlers; .NET
		/// Core ignores it.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static int RoutingGetNumVirtuals (IntPtr routing)
		{
			// A non-null LoadError short-circuits the call: the same stored exception object is
			// thrown on every attempt, and the extern is never entered.
			if (Settings.LoadError == null) {
				try {
					// Initialized only to satisfy definite assignment; the extern's return value
					// overwrites it before any use.
					int returnValue = default (int);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingGetNumVirtuals (routing, out delegateError, out delegateErrorMessage);
					// Status is checked before the count is returned, so the caller receives the
					// value only if HandleError returns normally.
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					// A new AccessViolationException is built from the message alone, so its stack
					// trace starts here rather than at the native fault.
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// num is an int index into the router's virtual entries; RoutingGetNumVirtuals returns an
		/// int count for the same router handle, which callers can use as the bound.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetVirtual ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, int num, [DeclareNativeType("Intersection*")] ref IntPtr inter, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetVirtual (IntPtr routing, int num, ref IntPtr inter)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetVirtual (routing, num, ref inter, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Eight of the ten arguments are ref, so each must be initialized before the call and each
		/// comes back carrying whatever the native side writes; linkid is declared uint64 natively,
		/// matching ulong.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_LinkGetUniDetails ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("Link*")] IntPtr link, ref uint distance, [DeclareNativeType("uint64")] ref ulong linkid, [DeclareNativeType("const link_flags*")] ref IntPtr flags, ref ushort linkno, ref FeatureInfo street, [DeclareNativeType("Intersection*")] ref IntPtr other, [DeclareNativeType("Link*")] ref IntPtr prev, ref uint isMask, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void LinkGetUniDetails (IntPtr routing, IntPtr link, ref uint distance, ref ulong linkid, ref IntPtr flags, ref ushort linkno, ref FeatureInfo street, ref IntPtr other, ref IntPtr prev, ref uint isMask)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// The ref arguments are forwarded in declaration order; reordering either
					// signature would silently swap values, because distance and isMask are both
					// uint and other and prev are both IntPtr.
					_interop_LinkGetUniDetails (routing, link, ref distance, ref linkid, ref flags, ref linkno, ref street, ref other, ref prev, ref isMask, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The time comes back through an out double instead of the return value;
		/// RoutingSetCurrentTime writes the counterpart value, named seconds there.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetCurrentTime ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out double result, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetCurrentTime (IntPtr routing, out double result)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// result is an out parameter assigned by the native call; if HandleError
					// throws afterwards, the caller never observes it.
					_interop_RoutingGetCurrentTime (routing, out result, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// seconds is passed by value as a double; this wrapper applies no range or sign check
		/// before forwarding it.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetCurrentTime ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, double seconds, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetCurrentTime (IntPtr routing, double seconds)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetCurrentTime (routing, seconds, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// func is marshaled as a native function pointer through a thunk that is valid only while
		/// the delegate object stays reachable; this wrapper keeps no reference after returning, so
		/// a caller whose native side keeps calling it must hold func alive itself.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetKeepout ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [MarshalAs(UnmanagedType.FunctionPtr)] RoutingStrategy.KeepoutDelegate func, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetKeepout (IntPtr strat, RoutingStrategy.KeepoutDelegate func)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetKeepout (strat, func, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The file name crosses as a byte pointer rather than a marshaled string, so the wrapper
		/// controls the encoding and terminator itself.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingDumpNetwork ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, byte* _fname, bool routed, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingDumpNetwork (IntPtr routing, string fname, bool routed)
		{
			if (Settings.LoadError == null) {
				try {
					// The name is encoded as UTF-8 and a NUL is appended, producing a C string;
					// "net.txt" becomes 8 bytes, and a null fname becomes just the terminator,
					// since null + "\0" is "\0". The array stays pinned only inside this fixed
					// block, so the native side must not keep the pointer.
					fixed (Byte* _fname = Encoding.UTF8.GetBytes (fname + "\0")) {
						GBError delegateError;
						IntPtr delegateErrorMessage;
						_interop_RoutingDumpNetwork (routing, _fname, routed, out delegateError, out delegateErrorMessage);
						Error.HandleError (delegateError, delegateErrorMessage);
					}
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// other and prev are ref pointers that the native call may rewrite; the int result is
		/// returned unconverted, so any reading of it as a flag is left to the caller.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern int _interop_LinkIsSuper ([DeclareNativeType("Link*")] IntPtr link, [DeclareNativeType("Intersection*")] ref IntPtr other, [DeclareNativeType("Link*")] ref IntPtr prev, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static int LinkIsSuper (IntPtr link, ref IntPtr other, ref IntPtr prev)
		{
			if (Settings.LoadError == null) {
				try {
					int returnValue = default (int);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_LinkIsSuper (link, ref other, ref prev, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// profile is a RoutingProfile* handle, the same declared type that RoutingDeleteProfile
		/// accepts; country is passed by value alongside it.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetProfile ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, Country country, [DeclareNativeType("RoutingProfile*")] IntPtr profile, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetProfile (IntPtr strat, Country country, IntPtr profile)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetProfile (strat, country, profile, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Takes exactly the same arguments as RoutingStrategySetProfile but binds a different
		/// native entry point, so choosing between the two is the only difference on this side.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetProfileWithVehicleSpec ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, Country country, [DeclareNativeType("RoutingProfile*")] IntPtr profile, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetProfileWithVehicleSpec (IntPtr strat, Country country, IntPtr profile)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetProfileWithVehicleSpec (strat, country, profile, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The speed is keyed by the pair speedCat and funcClass, both uint;
		/// RoutingProfileGetSpeedKmh reads back with the same pair, so a value set for (2, 3) is
		/// read with (2, 3).
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingProfileSetSpeed ([DeclareNativeType("RoutingProfile*")] IntPtr profile, uint speedCat, uint funcClass, double speed, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingProfileSetSpeed (IntPtr profile, uint speedCat, uint funcClass, double speed)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingProfileSetSpeed (profile, speedCat, funcClass, speed, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The result comes back through an out double; the name gives the unit as km/h, while the
		/// setter's parameter carries no unit in its name.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingProfileGetSpeedKmh ([DeclareNativeType("RoutingProfile*")] IntPtr profile, uint speedCat, uint funcClass, out double speedKmh, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingProfileGetSpeedKmh (IntPtr profile, uint speedCat, uint funcClass, out double speedKmh)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingProfileGetSpeedKmh (profile, speedCat, funcClass, out speedKmh, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The getter copies a whole CostModelDataStreetLinks struct out by value, so later edits
		/// to the managed copy do not reach the strategy until it is sent back through the setter.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetCostModelDataStreetLinks ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("CostModelDataStreetLinks")] out CostModelDataStreetLinks costModelDataStreeLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetCostModelDataStreetLinks (IntPtr strat, out CostModelDataStreetLinks costModelDataStreeLinks)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetCostModelDataStreetLinks (strat, out costModelDataStreeLinks, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Unlike the getter, the setter takes a raw pointer: the caller must place a block laid
		/// out as CostModelDataStreetLinks in memory, for example pinned or allocated with Marshal,
		/// and keep it valid through the call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetCostModelDataStreetLinks ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("CostModelDataStreetLinks*")] IntPtr costModelDataStreeLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetCostModelDataStreetLinks (IntPtr strat, IntPtr costModelDataStreeLinks)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetCostModelDataStreetLinks (strat, costModelDataStreeLinks, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Same out-by-value copy scheme as the street-links getter, applied to the general cost
		/// model block.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetCostModelDataGeneral ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("CostModelDataGeneral")] out CostModelDataGeneral costModelDataGeneral, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetCostModelDataGeneral (IntPtr strat, out CostModelDataGeneral costModelDataGeneral)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetCostModelDataGeneral (strat, out costModelDataGeneral, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Needs a pointer to caller-prepared memory laid out as CostModelDataGeneral, which must
		/// remain valid at least for the duration of this call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetCostModelDataGeneral ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("CostModelDataGeneral*")] IntPtr costModelDataGeneral, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetCostModelDataGeneral (IntPtr strat, IntPtr costModelDataGeneral)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetCostModelDataGeneral (strat, costModelDataGeneral, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The U-turn cost model is also copied out whole; the managed struct layout must match the
		/// native one for the copy to be meaningful.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetCostModelDataUTurn ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("CostModelDataUTurn")] out CostModelDataUTurn costModelDataUTurn, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetCostModelDataUTurn (IntPtr strat, out CostModelDataUTurn costModelDataUTurn)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetCostModelDataUTurn (strat, out costModelDataUTurn, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Pointer-based setter mirroring the other cost model setters; the struct read comes from
		/// memory the caller owns.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetCostModelDataUTurn ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("CostModelDataUTurn*")] IntPtr costModelDataUTurn, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetCostModelDataUTurn (IntPtr strat, IntPtr costModelDataUTurn)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetCostModelDataUTurn (strat, costModelDataUTurn, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// A managed bool with default marshaling, sent as a 4-byte BOOL; separate from the
		/// dead-end setting below.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyAllowUTurns ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool allowUTurns, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyAllowUTurns (IntPtr strat, bool allowUTurns)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyAllowUTurns (strat, allowUTurns, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Despite the parameter name allowUTurns, the value is a DeadendUTurnBehavior, not a bool,
		/// so it can carry more than two states.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyAllowUTurnsAtDeadend ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, DeadendUTurnBehavior allowUTurns, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyAllowUTurnsAtDeadend (IntPtr strat, DeadendUTurnBehavior allowUTurns)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyAllowUTurnsAtDeadend (strat, allowUTurns, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The radius goes in as a double whose name gives kilometres;
		/// RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm returns the stored value directly
		/// as its result.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, double radius, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm (IntPtr strat, double radius)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm (strat, radius, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns the double directly instead of through an out parameter, but only after
		/// HandleError has seen the status.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern double _interop_RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static double RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm (IntPtr strat)
		{
			if (Settings.LoadError == null) {
				try {
					double returnValue = default (double);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm (strat, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The speed is sent in metres per second; a caller holding 90 km/h would pass 25.0, since
		/// 90000 m / 3600 s = 25.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetAstarSpeedMetersPerSecond ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, double aStarMetresPerSecond, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetAstarSpeedMetersPerSecond (IntPtr strat, double aStarMetresPerSecond)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetAstarSpeedMetersPerSecond (strat, aStarMetresPerSecond, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Read-back counterpart returning metres per second directly as a double.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern double _interop_RoutingStrategyGetAstarSpeedMetersPerSecond ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static double RoutingStrategyGetAstarSpeedMetersPerSecond (IntPtr strat)
		{
			if (Settings.LoadError == null) {
				try {
					double returnValue = default (double);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingStrategyGetAstarSpeedMetersPerSecond (strat, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Sets the heuristic switch; RoutingStrategyGetEnableHeuristic reads it back through an
		/// out bool.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetEnableHeuristic ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool enableHeuristic, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetEnableHeuristic (IntPtr strat, bool enableHeuristic)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetEnableHeuristic (strat, enableHeuristic, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// enableHeuristic is out, marshaled from a native 4-byte BOOL back into a managed bool.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetEnableHeuristic ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, out bool enableHeuristic, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetEnableHeuristic (IntPtr strat, out bool enableHeuristic)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetEnableHeuristic (strat, out enableHeuristic, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The getter precedes its setter here; both use the alwaysExpandSlinks name and default
		/// bool marshaling.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetAlwaysExpandSuperLinks ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, out bool alwaysExpandSlinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetAlwaysExpandSuperLinks (IntPtr strat, out bool alwaysExpandSlinks)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetAlwaysExpandSuperLinks (strat, out alwaysExpandSlinks, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Setter counterpart; the value is forwarded unchanged.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetAlwaysExpandSuperLinks ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool alwaysExpandSlinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetAlwaysExpandSuperLinks (IntPtr strat, bool alwaysExpandSlinks)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetAlwaysExpandSuperLinks (strat, alwaysExpandSlinks, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Loading parameters are copied out by value into NetworkLoadingParamsData.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetNetworkLoadingParameters ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, out NetworkLoadingParamsData networkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetNetworkLoadingParameters (IntPtr strat, out NetworkLoadingParamsData networkLoadingParams)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetNetworkLoadingParameters (strat, out networkLoadingParams, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Unlike the cost model setters, this one takes the struct by value, so the marshaler
		/// copies it for the call and no caller memory needs pinning.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetNetworkLoadingParameters ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, NetworkLoadingParamsData networkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetNetworkLoadingParameters (IntPtr strat, NetworkLoadingParamsData networkLoadingParams)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetNetworkLoadingParameters (strat, networkLoadingParams, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The native declaration names LazyNetworkLoadingParamsDataGen while the managed type is
		/// LazyNetworkLoadingParamsData; the two layouts must agree field by field for the copy to
		/// be correct.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetLazyNetworkLoadingParameters ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("LazyNetworkLoadingParamsDataGen")] out LazyNetworkLoadingParamsData lazyNetworkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetLazyNetworkLoadingParameters (IntPtr strat, out LazyNetworkLoadingParamsData lazyNetworkLoadingParams)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetLazyNetworkLoadingParameters (strat, out lazyNetworkLoadingParams, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Passed by value, like the non-lazy setter, so the struct is copied for the duration of
		/// the call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetLazyNetworkLoadingParameters ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("LazyNetworkLoadingParamsDataGen")] LazyNetworkLoadingParamsData lazyNetworkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetLazyNetworkLoadingParameters (IntPtr strat, LazyNetworkLoadingParamsData lazyNetworkLoadingParams)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetLazyNetworkLoadingParameters (strat, lazyNetworkLoadingParams, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// These three switches each forward a single bool to the strategy, with no dependency
		/// between them on this side.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyEnableConstraints ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool enableConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyEnableConstraints (IntPtr strat, bool enableConstraints)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyEnableConstraints (strat, enableConstraints, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// obeyPreferredConstraints is independent of enableConstraints here; any interplay between
		/// them is decided natively.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyObeyPreferredConstraints ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool obeyPreferredConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyObeyPreferredConstraints (IntPtr strat, bool obeyPreferredConstraints)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyObeyPreferredConstraints (strat, obeyPreferredConstraints, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Forwards the ignore-driving-direction bool unchanged.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyIgnoreDrivingDirection ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool ignoreDrivingDirection, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyIgnoreDrivingDirection (IntPtr strat, bool ignoreDrivingDirection)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyIgnoreDrivingDirection (strat, ignoreDrivingDirection, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The penalty is a uint, so negative values cannot be expressed; its unit is not stated in
		/// this signature.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetUTurnPenalty ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, uint penalty, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetUTurnPenalty (IntPtr strat, uint penalty)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetUTurnPenalty (strat, penalty, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns a UIntPtr, whose width follows the process: 32 bits in a 32-bit process and 64
		/// in a 64-bit one. ToUInt64 widens it for arithmetic without losing bits.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern UIntPtr _interop_RoutingGetTotalMemoryUsage ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static UIntPtr RoutingGetTotalMemoryUsage (IntPtr routing)
		{
			if (Settings.LoadError == null) {
				try {
					UIntPtr returnValue = default (UIntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingGetTotalMemoryUsage (routing, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// constraints is ref, so the native side can store a pointer into the caller's IntPtr; tz
		/// is also ref and must be initialized before the call. The results are released through
		/// RoutingFreeConstraints, which takes the same declared LinkConstraintData** type.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetConstraints ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon startLoc, [DeclareNativeType("LinkConstraintData**")] ref IntPtr constraints, uint times, ref TimeZone tz, bool wantValidConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetConstraints (IntPtr routing, LatLon startLoc, ref IntPtr constraints, uint times, ref TimeZone tz, bool wantValidConstraints)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetConstraints (routing, startLoc, ref constraints, times, ref tz, wantValidConstraints, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// entries goes by value, so the caller's variable is left unchanged and still holds the
		/// old address afterwards; clearing it is up to the caller.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingFreeConstraints ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("LinkConstraintData**")] IntPtr entries, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingFreeConstraints (IntPtr routing, IntPtr entries)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingFreeConstraints (routing, entries, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// appearance is a native IntersectionAppearance pointer, for example one returned through
		/// RoutingCullRoute or RoutingCalculateRoute; marshalledAppearance is the managed struct
		/// that the call fills by ref.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetIntersectionAppearance ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("IntersectionAppearance*")] IntPtr appearance, ref IntersectionAppearanceUnmanaged marshalledAppearance, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetIntersectionAppearance (IntPtr routing, IntPtr appearance, ref IntersectionAppearanceUnmanaged marshalledAppearance)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetIntersectionAppearance (routing, appearance, ref marshalledAppearance, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// useTolls is an int rather than a bool, so it is forwarded as-is and may carry more than
		/// two values.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetTollRoads ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, int useTolls, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetTollRoads (IntPtr strat, int useTolls)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetTollRoads (strat, useTolls, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Copies the router's VehicleSpec out by value; editing the copy changes nothing until it
		/// is passed to RoutingSetVehicleSpec.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetVehicleSpec ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetVehicleSpec (IntPtr routing, out VehicleSpec vehicleSpec)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetVehicleSpec (routing, out vehicleSpec, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The spec is copied in by value, so the caller's struct may be reused or changed right
		/// after the call returns.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetVehicleSpec ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetVehicleSpec (IntPtr routing, VehicleSpec vehicleSpec)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetVehicleSpec (routing, vehicleSpec, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// links is a raw ulong pointer with a separate count; the caller must keep that memory
		/// fixed or otherwise stable through the call, and numLinks must not exceed the number of
		/// elements behind it.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingSetBondedLinks ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr router, [DeclareNativeType("uint64*")] void* _links, int numLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingSetBondedLinks (IntPtr router, ulong* links, int numLinks)
		{
			if (Settings.LoadError == null) {
				try {
					// An implicit pointer conversion, not a copy: native code reads the caller's
					// memory directly.
					void* _links = links;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetBondedLinks (router, _links, numLinks, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// ulong is blittable, so the marshaler pins linkids and passes its first element's address
		/// instead of copying; length travels separately and is never compared with linkids.Length
		/// here.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingCreateConstraintWithSpeedLimit ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr router, [DeclareNativeType("uint64")] ulong fromLink, [DeclareNativeType("uint64*")] ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc, uint speedMph, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingCreateConstraintWithSpeedLimit (IntPtr router, ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc, uint speedMph)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingCreateConstraintWithSpeedLimit (router, fromLink, linkids, length, startLoc, firstInterLoc, endLoc, speedMph, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Same shape as the speed-limit variant but ends with a penalty; the name gives
		/// centiseconds, so a 2.5-second penalty is passed as 250.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingCreateConstraintWithTimePenalty ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr router, [DeclareNativeType("uint64")] ulong fromLink, [DeclareNativeType("uint64*")] ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc, uint penaltyCentiseconds, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingCreateConstraintWithTimePenalty (IntPtr router, ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc, uint penaltyCentiseconds)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingCreateConstraintWithTimePenalty (router, fromLink, linkids, length, startLoc, firstInterLoc, endLoc, penaltyCentiseconds, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// forbid is an int and is forwarded unchanged, with no conversion to 0 or 1.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyForbidRoadCrossing ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, int forbid, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyForbidRoadCrossing (IntPtr strat, int forbid)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyForbidRoadCrossing (strat, forbid, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Ferry use is a plain bool, sent with default 4-byte BOOL marshaling.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetUseFerries ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool value, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetUseFerries (IntPtr strat, bool value)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetUseFerries (strat, value, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The reset kind is chosen by a RouteResetType value; RoutingClearNetwork below takes no
		/// such argument and binds a separate entry point.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingResetNetwork ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteResetType type, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingResetNetwork (IntPtr routing, RouteResetType type)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingResetNetwork (routing, type, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// startApp and finalApp are ref pointers the native side may replace. cancelHandle points
		/// to a caller-owned int declared const natively, so the caller must keep that int alive
		/// until the call returns.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingCullRoute ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("IntersectionAppearance*")] ref IntPtr startApp, [DeclareNativeType("IntersectionAppearance*")] ref IntPtr finalApp, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingCullRoute (IntPtr routing, ref IntPtr startApp, ref IntPtr finalApp, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingCullRoute (routing, ref startApp, ref finalApp, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// One of the few wrappers here that takes no router handle. points is a caller-sized
		/// buffer: uint is blittable, so the array is pinned and native writes land in it directly.
		/// max_points is forwarded without being checked against points.Length, and num_points
		/// comes back by ref.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern int _interop_GeoBaseQueryLinkInfo (FeatureInfo street, uint link_no, ref GBMarshalHelper.gb_address result, uint[] points, ref int num_points, uint max_points, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static int GeoBaseQueryLinkInfo (FeatureInfo street, uint link_no, ref GBMarshalHelper.gb_address result, uint[] points, ref int num_points, uint max_points)
		{
			if (Settings.LoadError == null) {
				try {
					int returnValue = default (int);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_GeoBaseQueryLinkInfo (street, link_no, ref result, points, ref num_points, max_points, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// rect goes by ref, so the native side reads the caller's Rectangle in place. cb is
		/// marshaled as a function pointer and must stay reachable while native code may call it.
		/// userObj is an opaque pointer passed along with it, and the int result is returned after
		/// the status check.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern int _interop_GeoBase_Routing_InflatingBoxesNetworkBuilder_QueryStreetLinksWithinRectangle (ref Rectangle rect, [MarshalAs(UnmanagedType.FunctionPtr)] InteropAddLink cb, IntPtr userObj, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static int GeoBase_Routing_InflatingBoxesNetworkBuilder_QueryStreetLinksWithinRectangle (ref Rectangle rect, InteropAddLink cb, IntPtr userObj)
		{
			if (Settings.LoadError == null) {
				try {
					int returnValue = default (int);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_GeoBase_Routing_InflatingBoxesNetworkBuilder_QueryStreetLinksWithinRectangle (ref rect, cb, userObj, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns a new native router handle as IntPtr; the handle is released through
		/// DeleteRouting, and until then it is what every router-taking wrapper expects.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_CreateRouting (out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr CreateRouting ()
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_CreateRouting (out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// After this call the handle refers to released native state, so the caller must not pass
		/// it to any other wrapper again.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_DeleteRouting ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void DeleteRouting (IntPtr routing)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_DeleteRouting (routing, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Takes only the router handle; compare RoutingResetNetwork, which selects a reset kind.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingClearNetwork ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingClearNetwork (IntPtr routing)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingClearNetwork (routing, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// del is marshaled as a function pointer; if the router keeps it for later callbacks, the
		/// caller must keep the delegate alive at least that long.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetOnLinkDone ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [MarshalAs(UnmanagedType.FunctionPtr)] Route.LinkDone del, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetOnLinkDone (IntPtr routing, Route.LinkDone del)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetOnLinkDone (routing, del, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// customObj is an opaque IntPtr handed over with the callback; nothing here pins or roots
		/// any managed object it may refer to.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetStrategyCustomFunc ([DeclareNativeType("RoutingStrategy*")] IntPtr UnmanagedStrategy, [MarshalAs(UnmanagedType.FunctionPtr)] RouteCustomEvalInt value, IntPtr customObj, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetStrategyCustomFunc (IntPtr UnmanagedStrategy, RouteCustomEvalInt value, IntPtr customObj)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetStrategyCustomFunc (UnmanagedStrategy, value, customObj, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// KeyAccessPredicateInt is sent as a native function pointer declared KeyAccessPredicate;
		/// the usual delegate-lifetime rule for callbacks held natively applies.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetStrategyKeyAccessPredicate ([DeclareNativeType("RoutingStrategy*")] IntPtr UnmanagedStrategy, [MarshalAs(UnmanagedType.FunctionPtr)][DeclareNativeType("KeyAccessPredicate")] KeyAccessPredicateInt value, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetStrategyKeyAccessPredicate (IntPtr UnmanagedStrategy, KeyAccessPredicateInt value)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetStrategyKeyAccessPredicate (UnmanagedStrategy, value, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Registers a progress callback on the router; the delegate's thunk is only valid while
		/// the delegate stays reachable.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetRouteProgress ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [MarshalAs(UnmanagedType.FunctionPtr)] NativeRouting.ProgressDelegate progress, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetRouteProgress (IntPtr routing, NativeRouting.ProgressDelegate progress)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetRouteProgress (routing, progress, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// numStops travels separately from stops.Length and is not compared with it here; the
		/// array goes through the default array marshaling for its element type.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingBuildStopNodes ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingBuildStopNodes (IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingBuildStopNodes (routing, stops, numStops, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The widest call here, with thirteen managed arguments. aStop is ref, so results can be
		/// written back into it. indexesToCalculate is an int[] and therefore pinned, with
		/// numIndexesToCalculate as its unchecked count. maxCost is a LinkCost passed by value.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingCalculateMatrix ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops, ref RouteStopFullUnmanaged aStop, int stopNum, [DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool CalcTimeDist, int maxStops, [DeclareNativeType("GeoBase::Routing::LinkCost")] LinkCost maxCost, bool obeyConstraints, int[] indexesToCalculate, int numIndexesToCalculate, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingCalculateMatrix (IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops, ref RouteStopFullUnmanaged aStop, int stopNum, IntPtr strat, bool CalcTimeDist, int maxStops, LinkCost maxCost, bool obeyConstraints, int[] indexesToCalculate, int numIndexesToCalculate, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// Arguments are forwarded in declaration order; stops/numStops and
					// indexesToCalculate/numIndexesToCalculate are separate pairs, and mixing them
					// up would still compile.
					_interop_RoutingCalculateMatrix (routing, stops, numStops, ref aStop, stopNum, strat, CalcTimeDist, maxStops, maxCost, obeyConstraints, indexesToCalculate, numIndexesToCalculate, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Takes a stop by ref plus a bool; no router handle is involved, so the call works on the
		/// stop's own data.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingFreeStopCosts (ref RouteStopFullUnmanaged stop, bool calcTimeAndDist, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingFreeStopCosts (ref RouteStopFullUnmanaged stop, bool calcTimeAndDist)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingFreeStopCosts (ref stop, calcTimeAndDist, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// stop points to a single RouteStopFullUnmanaged, declared RouteStopFull* natively; the
		/// caller must keep it fixed while the call runs.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingAddStopNode ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RouteStopFull*")] void* _stop, int stopIndex, bool isWaypoint, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingAddStopNode (IntPtr routing, RouteStopFullUnmanaged* stop, int stopIndex, bool isWaypoint, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					// Pointer conversion only; the stop is neither copied nor pinned by this
					// wrapper.
					void* _stop = stop;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingAddStopNode (routing, _stop, stopIndex, isWaypoint, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// stops is a pointer to numStops consecutive entries, so the caller usually obtains it
		/// from a fixed block over an array with at least that many elements.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingInitNetwork ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RouteStopFull*")] void* _stops, int numStops, [DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool quick, RouteTypes routeType, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingInitNetwork (IntPtr routing, RouteStopFullUnmanaged* stops, int numStops, IntPtr strat, bool quick, RouteTypes routeType, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					void* _stops = stops;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingInitNetwork (routing, _stops, numStops, strat, quick, routeType, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns an int plus several outputs: startAppPtr, endAppPtr, seconds and violations are
		/// ref and may be rewritten, culled is out, and maxMemoryUsage is an int limit forwarded
		/// unchanged.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern int _interop_RoutingCalculateRoute ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RoutingStrategy*")] IntPtr strategy, int startLegIndex, int numberOfLegs, int legStartSecs, RouteTypes routeType, [DeclareNativeType("GeoBase::Routing::LinkCost")] LinkCost maxCost, int maxMemoryUsage, [DeclareNativeType("IntersectionAppearance*")] ref IntPtr startAppPtr, [DeclareNativeType("IntersectionAppearance*")] ref IntPtr endAppPtr, ref double seconds, bool illegal_retry, [DeclareNativeType("LinkConstraintData**")] ref IntPtr violations, out int culled, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static int RoutingCalculateRoute (IntPtr routing, IntPtr strategy, int startLegIndex, int numberOfLegs, int legStartSecs, RouteTypes routeType, LinkCost maxCost, int maxMemoryUsage, ref IntPtr startAppPtr, ref IntPtr endAppPtr, ref double seconds, bool illegal_retry, ref IntPtr violations, out int culled, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					int returnValue = default (int);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// The call runs to completion and the status is checked before returnValue,
					// culled and the ref values are usable; cancelHandle is a caller-owned int
					// that must outlive the call.
					returnValue = _interop_RoutingCalculateRoute (routing, strategy, startLegIndex, numberOfLegs, legStartSecs, routeType, maxCost, maxMemoryUsage, ref startAppPtr, ref endAppPtr, ref seconds, illegal_retry, ref violations, out culled, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Argument order differs from RoutingInitNetwork: routeType comes before the stops pointer
		/// here and after strat there, so the two calls are not interchangeable at a call site.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingAddStreetLinksAroundLocations ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteTypes routeType, [DeclareNativeType("RouteStopFull*")] void* _stops, int numStops, bool quick, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingAddStreetLinksAroundLocations (IntPtr routing, RouteTypes routeType, RouteStopFullUnmanaged* stops, int numStops, bool quick, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					// The stops pointer is forwarded without a copy, so the entries must stay
					// fixed until the call returns.
					void* _stops = stops;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingAddStreetLinksAroundLocations (routing, routeType, _stops, numStops, quick, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// start is a native Intersection pointer; iu is a managed struct filled by ref.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetIntersection ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("Intersection*")] IntPtr start, ref IntersectionUnmanaged iu, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetIntersection (IntPtr routing, IntPtr start, ref IntersectionUnmanaged iu)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetIntersection (routing, start, ref iu, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns a native Intersection pointer for a LatLon; it binds a different entry point
		/// from RoutingQueryIntersectionAtPoint, which takes the same arguments.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingGetOrCreateIntersectionAtPoint ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingGetOrCreateIntersectionAtPoint (IntPtr routing, LatLon loc)
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingGetOrCreateIntersectionAtPoint (routing, loc, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Same signature as the get-or-create variant; callers should check the returned IntPtr
		/// before using it.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingQueryIntersectionAtPoint ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingQueryIntersectionAtPoint (IntPtr routing, LatLon loc)
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingQueryIntersectionAtPoint (routing, loc, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The int result is returned unconverted, so comparing it to zero is the caller's choice.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern int _interop_RoutingIntersectionIsDeadend ([DeclareNativeType("Intersection*")] IntPtr intersection, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static int RoutingIntersectionIsDeadend (IntPtr intersection)
		{
			if (Settings.LoadError == null) {
				try {
					int returnValue = default (int);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingIntersectionIsDeadend (intersection, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Creates a profile from a single bool and returns it as an IntPtr; RoutingDeleteProfile
		/// takes the matching RoutingProfile* for release.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingUnmanagedProfile (bool useAllSuperLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingUnmanagedProfile (bool useAllSuperLinks)
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingUnmanagedProfile (useAllSuperLinks, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The VehicleSpec is copied in by value onto an existing profile.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingUnmanagedProfileSetVehicleSpec ([DeclareNativeType("RoutingProfile*")] IntPtr profile, VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingUnmanagedProfileSetVehicleSpec (IntPtr profile, VehicleSpec vehicleSpec)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingUnmanagedProfileSetVehicleSpec (profile, vehicleSpec, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Only the array is sent, with no length, so the native side relies on its own expected
		/// element count; double is blittable, so the array is pinned rather than copied.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingUnmanagedProfileSetSpeedsKmh ([DeclareNativeType("RoutingProfile*")] IntPtr profile, double[] speedsKmh, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingUnmanagedProfileSetSpeedsKmh (IntPtr profile, double[] speedsKmh)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingUnmanagedProfileSetSpeedsKmh (profile, speedsKmh, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Creates a profile already bound to a vehicle spec, combining RoutingUnmanagedProfile and
		/// RoutingUnmanagedProfileSetVehicleSpec in one native call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingUnmanagedProfileWithVehicleSpec (VehicleSpec vehicleSpec, bool useAllSuperLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingUnmanagedProfileWithVehicleSpec (VehicleSpec vehicleSpec, bool useAllSuperLinks)
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingUnmanagedProfileWithVehicleSpec (vehicleSpec, useAllSuperLinks, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Looks up a profile on an existing strategy rather than creating one; the returned IntPtr
		/// should be checked before use.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_FindRoutingUnmanagedProfileWithVehicleSpec ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr FindRoutingUnmanagedProfileWithVehicleSpec (IntPtr strat, VehicleSpec vehicleSpec)
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_FindRoutingUnmanagedProfileWithVehicleSpec (strat, vehicleSpec, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// These three strategy factories take no arguments and return native handles;
		/// RoutingDeleteStrategy takes a RoutingStrategy* for release.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingUnmanagedStrategyFastest (out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingUnmanagedStrategyFastest ()
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingUnmanagedStrategyFastest (out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Second argument-free strategy factory; only the bound entry point differs from the
		/// fastest variant.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingUnmanagedStrategyShortest (out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingUnmanagedStrategyShortest ()
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingUnmanagedStrategyShortest (out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Third factory, for the pedestrian strategy.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingUnmanagedStrategyForPedestrian (out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingUnmanagedStrategyForPedestrian ()
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingUnmanagedStrategyForPedestrian (out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Releases a profile handle; reusing the IntPtr afterwards would point at released native
		/// state.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingDeleteProfile ([DeclareNativeType("RoutingProfile*")] IntPtr profile, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingDeleteProfile (IntPtr profile)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingDeleteProfile (profile, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Releases a strategy handle; any profile, callback or link edit handle set on it is
		/// managed separately by the caller.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingDeleteStrategy ([DeclareNativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingDeleteStrategy (IntPtr strategy)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingDeleteStrategy (strategy, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Both gba and gei are ref structs from GBMarshalHelper that the native call fills for the
		/// given location.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetIntersectionInfo ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, ref GBMarshalHelper.gb_address gba, ref GBMarshalHelper.geocode_extra_info gei, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetIntersectionInfo (IntPtr routing, LatLon loc, ref GBMarshalHelper.gb_address gba, ref GBMarshalHelper.geocode_extra_info gei)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetIntersectionInfo (routing, loc, ref gba, ref gei, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// shouldRecord is an int, not a bool, and is forwarded unchanged.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetRecordJournal ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, int shouldRecord, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetRecordJournal (IntPtr routing, int shouldRecord)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetRecordJournal (routing, shouldRecord, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The journal file name is encoded the same way as in RoutingDumpNetwork: UTF-8 bytes plus
		/// a trailing NUL, pinned only for the call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingSetJournalFile ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingSetJournalFile (IntPtr routing, string filename)
		{
			if (Settings.LoadError == null) {
				try {
					// A null filename yields a one-byte array holding only the terminator, so the
					// native side sees an empty string rather than a null pointer.
					fixed (Byte* _filename = Encoding.UTF8.GetBytes (filename + "\0")) {
						GBError delegateError;
						IntPtr delegateErrorMessage;
						_interop_RoutingSetJournalFile (routing, _filename, out delegateError, out delegateErrorMessage);
						Error.HandleError (delegateError, delegateErrorMessage);
					}
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// numStops is out and reports how many stops the replay produced; the caller needs it to
		/// size the buffer passed to RoutingGetFullStops.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingReplayJournal ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RoutingStrategy*")] IntPtr strat, out int numStops, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingReplayJournal (IntPtr routing, IntPtr strat, out int numStops, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingReplayJournal (routing, strat, out numStops, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// stops is a caller-supplied buffer declared RouteStopFull*; this wrapper neither
		/// allocates nor sizes it, so the caller must provide enough room for what the router
		/// holds.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetFullStops ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RouteStopFull*")] IntPtr stops, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetFullStops (IntPtr routing, IntPtr stops)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetFullStops (routing, stops, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Takes only the router handle and forwards it.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingResumeJournal ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingResumeJournal (IntPtr routing)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingResumeJournal (routing, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// fullStops and numStops are passed together as a raw pointer and its count; the memory
		/// stays owned by the caller.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingEndJournal ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RouteStopFull*")] IntPtr fullStops, int numStops, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingEndJournal (IntPtr routing, IntPtr fullStops, int numStops)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingEndJournal (routing, fullStops, numStops, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns nothing, unlike RoutingGetOrCreateIntersectionAtPoint, so any resulting
		/// intersection has to be fetched through another call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingEnsureIntersectionExists ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingEnsureIntersectionExists (IntPtr routing, LatLon loc)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingEnsureIntersectionExists (routing, loc, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The first parameter is named routing but is declared RoutingStrategy*, so a strategy
		/// handle must be passed here, not a router; boolval is an int.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyEnhanceShortestRouting ([DeclareNativeType("RoutingStrategy*")] IntPtr routing, int boolval, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyEnhanceShortestRouting (IntPtr routing, int boolval)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyEnhanceShortestRouting (routing, boolval, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Also takes a strategy handle despite the routing name; val is a float, so the managed
		/// double must be narrowed by the caller.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyExtraProcessingRatio ([DeclareNativeType("RoutingStrategy*")] IntPtr routing, float val, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyExtraProcessingRatio (IntPtr routing, float val)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyExtraProcessingRatio (routing, val, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Attaches a LinkEditDatabase* handle, as created by LinkEditCreate, to a strategy; the
		/// database is not released here.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetLinkEdits ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("LinkEditDatabase*")] IntPtr linkEdits, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetLinkEdits (IntPtr strat, IntPtr linkEdits)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetLinkEdits (strat, linkEdits, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns a new link edit database handle; LinkEditBuild fills it and LinkEditDelete
		/// releases it.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_LinkEditCreate (out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr LinkEditCreate ()
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_LinkEditCreate (out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Two callbacks are marshaled for the build: warnDel and polyDel. They must stay reachable
		/// for the whole call, and for longer if the database keeps them.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_LinkEditBuild ([DeclareNativeType("LinkEditDatabase*")] IntPtr native, [DeclareNativeType("TransactionalRepository*")] IntPtr transactionalRepo, [DeclareNativeType("LinkEditDatabase::WarningDelegate")] CompiledLinkEdits.WarningDelegate warnDel, [DeclareNativeType("LinkEditDatabase::PolygonQueryDelegate")] CompiledLinkEdits.PolygonQueryDelegate polyDel, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void LinkEditBuild (IntPtr native, IntPtr transactionalRepo, CompiledLinkEdits.WarningDelegate warnDel, CompiledLinkEdits.PolygonQueryDelegate polyDel)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_LinkEditBuild (native, transactionalRepo, warnDel, polyDel, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns an int and writes out_speed; the lookup is keyed by a ulong link id together
		/// with a TrafficDirectionType.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern int _interop_LinkEditLookup ([DeclareNativeType("LinkEditDatabase*")] IntPtr native, ulong linkid, TrafficDirectionType direction, out int out_speed, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static int LinkEditLookup (IntPtr native, ulong linkid, TrafficDirectionType direction, out int out_speed)
		{
			if (Settings.LoadError == null) {
				try {
					int returnValue = default (int);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_LinkEditLookup (native, linkid, direction, out out_speed, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Releases the database handle; a strategy that still references it through
		/// RoutingStrategySetLinkEdits would point at released state.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_LinkEditDelete ([DeclareNativeType("LinkEditDatabase*")] IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void LinkEditDelete (IntPtr native)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_LinkEditDelete (native, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Allowed vehicle types are stored per funcClass, a uint key;
		/// RoutingStrategyGetAllowedVehicleTypes reads back with the same key.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetAllowedVehicleTypes ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, uint funcClass, VehicleType vt, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetAllowedVehicleTypes (IntPtr strat, uint funcClass, VehicleType vt)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetAllowedVehicleTypes (strat, funcClass, vt, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// vt is out and receives the VehicleType stored for that funcClass.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetAllowedVehicleTypes ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, uint funcClass, out VehicleType vt, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetAllowedVehicleTypes (IntPtr strat, uint funcClass, out VehicleType vt)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetAllowedVehicleTypes (strat, funcClass, out vt, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// info must point to caller-owned memory laid out as RouteCalcInfo; the native call writes
		/// into it, and nothing is returned through the method itself.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetCalcInfo ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RouteCalcInfo*")] IntPtr info, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetCalcInfo (IntPtr routing, IntPtr info)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetCalcInfo (routing, info, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Creates a behavior handle with no arguments; RoutingSetBehavior installs it and
		/// RoutingDeleteBehavior releases it.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingUnmanagedBehaviorDijkstra (out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingUnmanagedBehaviorDijkstra ()
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingUnmanagedBehaviorDijkstra (out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// func is marshaled as a function pointer for the contraction hierarchy behavior; since
		/// the behavior outlives this call, the delegate must be kept reachable for as long as the
		/// behavior exists.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingUnmanagedBehaviorContractionHierarchy ([MarshalAs(UnmanagedType.FunctionPtr)] ContractionHierarchyRoute.ContractionHierarchyRouteDelegate func, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingUnmanagedBehaviorContractionHierarchy (ContractionHierarchyRoute.ContractionHierarchyRouteDelegate func)
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingUnmanagedBehaviorContractionHierarchy (func, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Installs an AbstractRouterBehavior* on the router; deleting that behavior while it is
		/// installed would leave the router pointing at released state.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingSetBehavior ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("AbstractRouterBehavior*")] IntPtr UnmanagedBehavior, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingSetBehavior (IntPtr routing, IntPtr UnmanagedBehavior)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetBehavior (routing, UnmanagedBehavior, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Releases a behavior handle created by one of the behavior factories above.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingDeleteBehavior ([DeclareNativeType("AbstractRouterBehavior*")] IntPtr behavior, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingDeleteBehavior (IntPtr behavior)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingDeleteBehavior (behavior, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Sets two independent bools, allowsFallback and allowsDetour, in one call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_BehaviorSetProperties ([DeclareNativeType("AbstractRouterBehavior*")] IntPtr behavior, bool allowsFallback, bool allowsDetour, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void BehaviorSetProperties (IntPtr behavior, bool allowsFallback, bool allowsDetour)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_BehaviorSetProperties (behavior, allowsFallback, allowsDetour, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// customRoutingAccessKeys is a pointer to a RouteMarshalHelper.CustomRoutingAccessKeyList;
		/// it is converted to void* without a copy, so the list must stay fixed through the call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingSetCustomRoutingAccessKeys ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, void* _customRoutingAccessKeys, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingSetCustomRoutingAccessKeys (IntPtr routing, RouteMarshalHelper.CustomRoutingAccessKeyList* customRoutingAccessKeys)
		{
			if (Settings.LoadError == null) {
				try {
					void* _customRoutingAccessKeys = customRoutingAccessKeys;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingSetCustomRoutingAccessKeys (routing, _customRoutingAccessKeys, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// The discard-bad-APs flag is read back through an out bool.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategyGetDiscardBadAPs ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, out bool discardBadAPs, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategyGetDiscardBadAPs (IntPtr strat, out bool discardBadAPs)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategyGetDiscardBadAPs (strat, out discardBadAPs, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Setter counterpart; the value is forwarded unchanged.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStrategySetDiscardBadAPs ([DeclareNativeType("RoutingStrategy*")] IntPtr strat, bool discardBadAPs, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStrategySetDiscardBadAPs (IntPtr strat, bool discardBadAPs)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStrategySetDiscardBadAPs (strat, discardBadAPs, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// entryIdx is an int, while RoutingGetNumberOfDiscardedAPEntries returns a UIntPtr count,
		/// so callers convert that count before comparing it with the index.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_RoutingGetDiscardedAPsPtr ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, int entryIdx, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr RoutingGetDiscardedAPsPtr (IntPtr routing, int entryIdx)
		{
			if (Settings.LoadError == null) {
				try {
					IntPtr returnValue = default (IntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingGetDiscardedAPsPtr (routing, entryIdx, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// managedMessage is a caller-allocated char buffer and maxSize is its capacity, passed
		/// together so the native side knows how much room it has; the buffer must remain allocated
		/// through the call.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingGetDiscardedAPMessage ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, int entryIdx, [DeclareNativeType("char*")] IntPtr managedMessage, int maxSize, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingGetDiscardedAPMessage (IntPtr routing, int entryIdx, IntPtr managedMessage, int maxSize)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingGetDiscardedAPMessage (routing, entryIdx, managedMessage, maxSize, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Returns the entry count as a platform-width UIntPtr; the valid indexes for the two calls
		/// above run from 0 to this count minus 1.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern UIntPtr _interop_RoutingGetNumberOfDiscardedAPEntries ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static UIntPtr RoutingGetNumberOfDiscardedAPEntries (IntPtr routing)
		{
			if (Settings.LoadError == null) {
				try {
					UIntPtr returnValue = default (UIntPtr);
					GBError delegateError;
					IntPtr delegateErrorMessage;
					returnValue = _interop_RoutingGetNumberOfDiscardedAPEntries (routing, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
					return returnValue;
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Takes only the router and a cancel handle; the int behind cancelHandle must stay valid
		/// until the call returns.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern void _interop_RoutingStitchMultiCountrySuperLinks ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static void RoutingStitchMultiCountrySuperLinks (IntPtr routing, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingStitchMultiCountrySuperLinks (routing, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		/// <summary>
		/// Two buffer/count pairs travel together here: stops with numStops as a raw pointer, and
		/// pointsAsUInt64 with length as a pinned ulong[]. Neither count is checked here against
		/// its buffer.
		/// </summary>
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_RoutingInitNetworkForDirections ([DeclareNativeType("GeoBase::Routing::Router*")] IntPtr routing, [DeclareNativeType("RouteStopFull*")] void* _stops, int numStops, [DeclareNativeType("RoutingStrategy*")] IntPtr strat, [DeclareNativeType("uint64*")] ulong[] pointsAsUInt64, int length, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void RoutingInitNetworkForDirections (IntPtr routing, RouteStopFullUnmanaged* stops, int numStops, IntPtr strat, ulong[] pointsAsUInt64, int length, IntPtr cancelHandle)
		{
			if (Settings.LoadError == null) {
				try {
					// Pointer conversion only; the stops pointer is forwarded as-is to the native
					// call.
					void* _stops = stops;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_RoutingInitNetworkForDirections (routing, _stops, numStops, strat, pointsAsUInt64, length, cancelHandle, out delegateError, out delegateErrorMessage);
					Error.HandleError (delegateError, delegateErrorMessage);
				} catch (AccessViolationException e) {
					throw new AccessViolationException (e.Message);
				} finally {}
			} else {
				throw Settings.LoadError;
			}
		}
		#endregion
	}
}
