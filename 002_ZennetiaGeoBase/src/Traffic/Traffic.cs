/*
 * Wraps a native traffic object that merges several traffic sources and answers link speed
 * queries, working in miles per hour. Initialize creates the native handle, wraps each source
 * through NativeTrafficSourceFactory, registers it on that handle and keeps the wrapper in
 * traffics. The speed methods fill LinkInfo structs and pass them to TrafficFillLinkSpeedsMph,
 * either on this object's handle or, in the static overloads, on one source's handle. Dispose or
 * the finalizer deletes the handle.
 */
using System;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Traffic
{
	[JSONSerializable]
	public class Traffic : IDisposable
	{
		protected virtual void OnDeserialize()
		{

		}
		protected virtual void OnSerialize()
		{
			throw new TrafficException("Cannot use Traffic class with GeoStream servers. Use GeoStreamTraffic instead.");
		}

		/// <summary>
		/// Reading this during serialization runs OnSerialize, which throws in this class, so only
		/// a subclass that overrides it can be serialized; setting it during deserialization runs
		/// the OnDeserialize hook.
		/// </summary>
		[Serialize]
		internal bool DeserializedDetectionProperty
		{
			get { OnSerialize(); return true; }
			set { OnDeserialize(); }
		}

		/// <summary>
		/// Same bound as the 16 slots filled when TMC codes are packed into a LinkInfo.
		/// </summary>
		internal const int
			MAX_TMCS_PER_LINK  = 16;

		internal INativeTrafficSource[] traffics;
		/// <summary>
		/// Returned by Expires; MaxValue when the constructor is given no expiry.
		/// </summary>
		DateTime expires;
		internal IntPtr native;

		[Serialize(StopAtVersion = "3.6.0.0")]
		bool disposed;

		/// <summary>
		/// Each access builds a new instance with no sources and MinValue expiry, which still
		/// passes the license check and allocates a native handle.
		/// </summary>
		internal static Traffic Empty
		{
			get
			{
				return new Traffic(new IGenericTrafficSource[0], DateTime.MinValue);
			}
		}

		protected internal Traffic(){}
		public Traffic(IGenericTrafficSource[] sources) : this(sources, DateTime.MaxValue){}

		public Traffic(IGenericTrafficSource[] sources, DateTime expires)
		{
			Initialize(sources, expires);
		}

		/// <summary>
		/// The license check comes before any native allocation. A null entry throws midway, after
		/// the native handle and all earlier sources have already been created and registered.
		/// </summary>
		protected void Initialize(IGenericTrafficSource[] sources, DateTime expires)
		{
			GeoBaseLicense.CheckCanUseTraffic ();

			native = TrafficInterop.TrafficCreateUnmanaged();
			this.expires = expires;

			traffics = new INativeTrafficSource [sources.Length];
			for (var i=0; i<sources.Length; ++i)
			{
				var source = sources[i];
				if (source == null) {
					throw new TrafficException("Please call GetLatestTraffic instead to obtain the traffic instance.");
				}
				var traffic = NativeTrafficSourceFactory.CreateNativeSource(source);
				TrafficInterop.TrafficRegisterSource(native, traffic.UnmanagedSource);
				traffics[i] = traffic;
			}
		}

		void Dispose(bool disposing)
		{
			// The flag makes the native delete happen once, even if Dispose is called again or the
			// finalizer runs later.
			if (!disposed)
			{
				TrafficInterop.TrafficDeleteUnmanaged(native);
				disposed = true;
			}
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Traffic()
		{
			Dispose(false);
		}

		public double GetSpeed(ulong link_id, TrafficDirectionType direction, DateTime time, SpeedUnit units)
		{
			return GetSpeedInt (null, link_id, time, null, units, direction);
		}

		public double GetSpeed(ulong link_id, TrafficDirectionType direction, DateTime time, TimeZone timeZone, SpeedUnit units)
		{
			return GetSpeedInt(null, link_id, time, timeZone, units, direction);
		}

		public double GetSpeed(ulong link_id, DateTime time, SpeedUnit units)
		{
			return GetSpeedInt (null, link_id, time, null, units, TrafficDirectionType.NotSpecified);
		}

		public double GetSpeed(ulong link_id, DateTime time, TimeZone timeZone, SpeedUnit units)
		{
			return GetSpeedInt(null, link_id, time, timeZone, units, TrafficDirectionType.NotSpecified);
		}

		/// <summary>
		/// A null offset becomes FeatureInfo.Unknown and both direction fields get the same value.
		/// The time zone is copied to a local and its address stored, so that pointer is only valid
		/// during this call.
		/// </summary>
		internal unsafe double GetSpeedInt(FeatureInfo? optOffset, ulong link_id, DateTime time, TimeZone? timeZone, SpeedUnit units, TrafficDirectionType directionType)
		{
			LinkInfo info = default (LinkInfo);

			info.offset = optOffset ?? FeatureInfo.Unknown;
			info.linkId = link_id;
			if (timeZone != null) {
				TimeZone tz = timeZone.Value;
				info.timeZonePtr = new IntPtr (&tz);
			}
			info.direction = directionType;
			info.originalHereTrafficDirection = directionType;

			info.time = (ulong) NativeRouting.ConvertRoutingTime (time);

			info.routeFlagsPtr = IntPtr.Zero;

			// Sentinel: if the native fill finds no speed it stays negative, and -1.0 is returned
			// in any unit rather than converted.
			info.trafficSpeedMph = -1;

			TrafficInterop.TrafficFillLinkSpeedsMph(native, &info, 1);

			if (info.trafficSpeedMph < 0)
				return -1.0;

			// The native result is always in miles per hour, so it is converted to the caller's
			// unit here.
			return MathUtil.ConvertUnits(info.trafficSpeedMph, SpeedUnit.MilesPerHour, units);
		}

		/// <summary>
		/// Same request as GetSpeedInt but against one native source handle, with no offset set,
		/// returning null rather than -1 when no speed is found.
		/// </summary>
		internal static unsafe TrafficInfo GetTrafficSourceLinkSpeed(IntPtr nativeTrafficSource, ulong linkId, TrafficDirectionType directionType, DateTime date, TimeZone? timeZone)
		{
			LinkInfo info = default (LinkInfo);

			info.linkId = linkId;

			info.time = (ulong) NativeRouting.ConvertRoutingTime (date);
			if (timeZone != null) {
				TimeZone tz = timeZone.Value;
				info.timeZonePtr = new IntPtr (&tz);
			}

			info.routeFlagsPtr = IntPtr.Zero;
			info.trafficSpeedMph = -1;
			info.direction = directionType;
			info.originalHereTrafficDirection = directionType;

			TrafficInterop.TrafficFillLinkSpeedsMph(nativeTrafficSource, &info, 1);

			if (info.trafficSpeedMph < 0)
				return null;

			return new TrafficInfo (info.trafficSpeedMph);
		}

		/// <summary>
		/// As above, for a link known by its TMC codes (at most 16) instead of its id.
		/// </summary>
		internal static unsafe TrafficInfo GetTrafficSourceLinkSpeed(IntPtr nativeTrafficSource, string[] tmcs, DateTime date, TimeZone? timeZone)
		{
			LinkInfo info = default (LinkInfo);

			// Only the first 16 codes are packed; extra entries are ignored and unused slots stay
			// zero. Link id and direction keep their default values.
			uint* codes = &info.tmcs.FixedElementField;
			for (int i = 0; i < tmcs.Length && i < 16; i++)
				codes[i] = LinkIdToTMC.PackTMC(tmcs[i]);

			info.time = (ulong) NativeRouting.ConvertRoutingTime (date);
			if (timeZone != null) {
				TimeZone tz = timeZone.Value;
				info.timeZonePtr = new IntPtr (&tz);
			}

			info.routeFlagsPtr = IntPtr.Zero;
			info.trafficSpeedMph = -1;

			TrafficInterop.TrafficFillLinkSpeedsMph(nativeTrafficSource, &info, 1);

			if (info.trafficSpeedMph < 0)
				return null;

			return new TrafficInfo (info.trafficSpeedMph);
		}

		/// <summary>
		/// Batch form: speeds are written in place into numLinkInfos structs starting at linkInfos,
		/// which the caller must keep valid for the call.
		/// </summary>
		internal unsafe void GetSpeedInt(LinkInfo* linkInfos, int numLinkInfos)
		{
			TrafficInterop.TrafficFillLinkSpeedsMph(native, linkInfos, numLinkInfos);
		}

		public DateTime Expires { get { return expires;}}
	}
}
