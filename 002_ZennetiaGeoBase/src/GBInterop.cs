using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TimeZone = Zennetia.GeoBase.TimeZone; // fixes ambiguity caused by the System.TimeZone class
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
	[InteropClass]
	internal class GBInterop
	{
#if __MonoCS__ || __MAC__ || __IOS__ || ANDROID
		private const string pinvokeDll = "libgeobase.so";
#else
        private const string pinvokeDll = "geobase.dll";
#endif

		static GBInterop()
		{
			GbInit.Initialize();
		}

		public static void EnsureInitialized()
		{}

		#region Private stuff

		[DllImport(pinvokeDll)]
		private static extern void _interop_FreeErrorMessage(IntPtr errorMessagePointer);
		internal static void FreeErrorMessage(IntPtr errorMessagePointer)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    _interop_FreeErrorMessage(errorMessagePointer);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		
		[DllImport(pinvokeDll)]
		private static extern void _interop_RethrowStartupError(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void RethrowStartupError()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_RethrowStartupError(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_Allocator_Alloc([DeclareNativeType("Allocator*")] IntPtr allocator, int count, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr Allocator_Alloc(IntPtr allocator, int count)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_Allocator_Alloc(allocator, count, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_GeoBaseGetCityState(int file_no, int fakezip, [DeclareNativeType("const utf8char*")] ref IntPtr cityname, byte[] state, ref GBMarshalHelper.gb_address addr, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GeoBaseGetCityState(int file_no, int fakezip, ref IntPtr cityname, byte[] state, ref GBMarshalHelper.gb_address addr)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseGetCityState(file_no, fakezip, ref cityname, state, ref addr, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseGetFullPostcode([DeclareNativeType("const char*")] IntPtr prefix, int Number, [DeclareNativeType("const char**")] IntPtr[] street, int numNames, uint fileNo, int country, [DeclareNativeType("char *")] IntPtr suffixBuffer, uint suffixBufferSize, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseGetFullPostcode(IntPtr prefix, int Number, IntPtr[] street, int numNames, uint fileNo, int country, IntPtr suffixBuffer, uint suffixBufferSize)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseGetFullPostcode(prefix, Number, street, numNames, fileNo, country, suffixBuffer, suffixBufferSize, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseGetSuffixFromPartialSuffix([DeclareNativeType("const char*")] IntPtr prefix, [DeclareNativeType("const char*")] IntPtr partialSuffix, [DeclareNativeType("const char**")] IntPtr[] street, int numNames, uint fileNo, int country, [DeclareNativeType("char *")] IntPtr suffixBuffer, uint suffixBufferSize, ref bool isUniqueMatch, ref int matchedNumber, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseGetSuffixFromPartialSuffix(IntPtr prefix, IntPtr partialSuffix, IntPtr[] street, int numNames, uint fileNo, int country, IntPtr suffixBuffer, uint suffixBufferSize, ref bool isUniqueMatch, ref int matchedNumber)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseGetSuffixFromPartialSuffix(prefix, partialSuffix, street, numNames, fileNo, country, suffixBuffer, suffixBufferSize, ref isUniqueMatch, ref matchedNumber, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll)]
		private static extern uint _interop_searchStreets(ref GBMarshalHelper.gb_searchStreetParams parms, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static uint searchStreets(ref GBMarshalHelper.gb_searchStreetParams parms)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    uint _retval_ = default(uint);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_searchStreets(ref parms, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_searchStreetsCleanup(ref GBMarshalHelper.gb_searchStreetParams parms, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void searchStreetsCleanup(ref GBMarshalHelper.gb_searchStreetParams parms)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_searchStreetsCleanup(ref parms, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseGetFullPostcodesOnStreet([DeclareNativeType("const char*")] IntPtr prefix, [DeclareNativeType("const char*")] IntPtr street, int fileNo, int country, GBMarshalHelper.sendBackPostCodeDelegate sendBackPostCode, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseGetFullPostcodesOnStreet(IntPtr prefix, IntPtr street, int fileNo, int country, GBMarshalHelper.sendBackPostCodeDelegate sendBackPostCode)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseGetFullPostcodesOnStreet(prefix, street, fileNo, country, sendBackPostCode, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		

		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseSetDrivingSide(Country country, DrivingSide side, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseSetDrivingSide(Country country, DrivingSide side)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseSetDrivingSide(country, side, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_CreatePostcodeReader(int fileNo, int country, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr CreatePostcodeReader(int fileNo, int country)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_CreatePostcodeReader(fileNo, country, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_DisposePostcodeReader([DeclareNativeType("PostcodeReader*")] IntPtr victim, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void DisposePostcodeReader(IntPtr victim)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_DisposePostcodeReader(victim, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_PostcodeReaderGetFakezipsFromPrefix([DeclareNativeType("PostcodeReader*")] IntPtr pcr, [DeclareNativeType("char*")] IntPtr prefix, [DeclareNativeType("uint*")] IntPtr fakezipArray, ref uint fakezipArraySize, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void PostcodeReaderGetFakezipsFromPrefix(IntPtr pcr, IntPtr prefix, IntPtr fakezipArray, ref uint fakezipArraySize)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_PostcodeReaderGetFakezipsFromPrefix(pcr, prefix, fakezipArray, ref fakezipArraySize, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_PostcodeReaderGetCentroidOfPostcode([DeclareNativeType("PostcodeReader*")] IntPtr pcr, [DeclareNativeType("char*")] IntPtr postcode, ref LatLon p, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void PostcodeReaderGetCentroidOfPostcode(IntPtr pcr, IntPtr postcode, ref LatLon p)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_PostcodeReaderGetCentroidOfPostcode(pcr, postcode, ref p, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_SetGeoBaseNetPath(byte* _path, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void SetGeoBaseNetPath(string path)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _path = System.Text.Encoding.UTF8.GetBytes(path + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_SetGeoBaseNetPath(_path, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe int _interop_GeoBaseFileContains(byte* _file, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static int GeoBaseFileContains(string file)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    fixed (byte* _file = System.Text.Encoding.UTF8.GetBytes(file + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _retval_ = _interop_GeoBaseFileContains(_file, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseCleanUp(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseCleanUp()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseCleanUp(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseFailHandler([MarshalAs(UnmanagedType.FunctionPtr)] GBMarshalHelper.FailDelegate f, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseFailHandler(GBMarshalHelper.FailDelegate f)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseFailHandler(f, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseGetCrossStreet(FeatureInfo street, LatLon intersection, ref FeatureInfo crossStreet, double maxdist, double heading, ref LatLon crossStreetIntersection, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseGetCrossStreet(FeatureInfo street, LatLon intersection, ref FeatureInfo crossStreet, double maxdist, double heading, ref LatLon crossStreetIntersection)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseGetCrossStreet(street, intersection, ref crossStreet, maxdist, heading, ref crossStreetIntersection, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_GetPointAddressListInterop([DeclareNativeType("Allocator*")] IntPtr allocator, [DeclareNativeType("LINKID")] ulong linkId, int country, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GetPointAddressListInterop(IntPtr allocator, ulong linkId, int country)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GetPointAddressListInterop(allocator, linkId, country, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern int _interop_GeoBase_ReverseGeoCoder_Rgc(ref GBMarshalHelper.gb_address result, LatLon location, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int GeoBase_ReverseGeoCoder_Rgc(ref GBMarshalHelper.gb_address result, LatLon location)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBase_ReverseGeoCoder_Rgc(ref result, location, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern int _interop_GeoBase_ReverseGeoCoder_RgcFull(ref GBMarshalHelper.gb_address result, ref GBMarshalHelper.geocode_extra_info extra, ref GBMarshalHelper.ReverseGeocodeInteropArgs args, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int GeoBase_ReverseGeoCoder_RgcFull(ref GBMarshalHelper.gb_address result, ref GBMarshalHelper.geocode_extra_info extra, ref GBMarshalHelper.ReverseGeocodeInteropArgs args)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBase_ReverseGeoCoder_RgcFull(ref result, ref extra, ref args, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBase_ReverseGeoCoder_Cleanup(ref GBMarshalHelper.gb_address address, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBase_ReverseGeoCoder_Cleanup(ref GBMarshalHelper.gb_address address)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBase_ReverseGeoCoder_Cleanup(ref address, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern void _interop_GetSpeedLimitFromLink(FeatureInfo streetOffset, uint linkno, int forwards, VehicleSpec spec, [DeclareNativeType("GeoBase::SpeedLimits::RegionalSpeedLimits*")] IntPtr regionalSpeedLimits, [DeclareNativeType("OS_TIME_T")] long time, out double speed, out SpeedUnit units, out SpeedLimitSource source, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetSpeedLimitFromLink(FeatureInfo streetOffset, uint linkno, int forwards, VehicleSpec spec, IntPtr regionalSpeedLimits, long time, out double speed, out SpeedUnit units, out SpeedLimitSource source)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetSpeedLimitFromLink(streetOffset, linkno, forwards, spec, regionalSpeedLimits, time, out speed, out units, out source, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern void _interop_GetSpeedLimit(LatLon location, double heading, VehicleSpec spec, [DeclareNativeType("GeoBase::SpeedLimits::RegionalSpeedLimits*")] IntPtr regionalSpeedLimits, [DeclareNativeType("OS_TIME_T")] long time, out double speed, out SpeedUnit units, out SpeedLimitSource source, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetSpeedLimit(LatLon location, double heading, VehicleSpec spec, IntPtr regionalSpeedLimits, long time, out double speed, out SpeedUnit units, out SpeedLimitSource source)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetSpeedLimit(location, heading, spec, regionalSpeedLimits, time, out speed, out units, out source, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseBuildLink(FeatureInfo linkid, uint linkno, ref UnmanagedStreetLink result, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseBuildLink(FeatureInfo linkid, uint linkno, ref UnmanagedStreetLink result)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseBuildLink(linkid, linkno, ref result, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseUnrefLink(ref UnmanagedStreetLink result, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseUnrefLink(ref UnmanagedStreetLink result)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseUnrefLink(ref result, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern int _interop_GeoBaseGetCountryForFakeZip(uint file_no, uint fakeZip, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int GeoBaseGetCountryForFakeZip(uint file_no, uint fakeZip)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseGetCountryForFakeZip(file_no, fakeZip, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseLookupString(uint file, uint number, out GBMarshalHelper.gb_string gbstr, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseLookupString(uint file, uint number, out GBMarshalHelper.gb_string gbstr)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseLookupString(file, number, out gbstr, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
        private static extern unsafe GBMarshalHelper.gb_street* _interop_GeoBaseLookupStreet(FeatureInfo linkid, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static unsafe GBMarshalHelper.gb_street* GeoBaseLookupStreet(FeatureInfo linkid)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBMarshalHelper.gb_street* _retval_ = default(GBMarshalHelper.gb_street*);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseLookupStreet(linkid, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
        private static extern unsafe int _interop_GeoBaseQueryStreets(out void* _road, ref Rectangle rect, int types, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal unsafe static int GeoBaseQueryStreets(out void* _road, ref Rectangle rect, int types, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseQueryStreets(out _road, ref rect, types, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
        private static extern unsafe int _interop_GeoBaseQueryStreetsAtPoints(out void* _road, [DeclareNativeType("uint_point*")] IntPtr points, int numPoints, int types, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static unsafe int GeoBaseQueryStreetsAtPoints(out void* _road, IntPtr points, int numPoints, int types, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseQueryStreetsAtPoints(out _road, points, numPoints, types, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
		[DllImport(pinvokeDll)]
        private static extern unsafe void _interop_GeoBaseCleanupQueryStreets(void* _road, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static unsafe void GeoBaseCleanupQueryStreets(GBMarshalHelper.gb_street* road)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    void* _road = road;
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseCleanupQueryStreets(_road, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern unsafe GBMarshalHelper.gb_street* _interop_GeoBaseNextStreet(void* _road, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static unsafe GBMarshalHelper.gb_street* GeoBaseNextStreet(GBMarshalHelper.gb_street* road)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBMarshalHelper.gb_street* _retval_ = default(GBMarshalHelper.gb_street*);
                    void* _road = road;
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseNextStreet(_road, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseFreeStreetResult(IntPtr tofree, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseFreeStreetResult(IntPtr tofree)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseFreeStreetResult(tofree, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
        private static extern unsafe void _interop_GeoBaseQueryLinks(ref Rectangle rect, void* _buffer, ref int buffersize, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static unsafe void GeoBaseQueryLinks(ref Rectangle rect, FeatureInfo* buffer, ref int buffersize, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    void* _buffer = buffer;
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseQueryLinks(ref rect, _buffer, ref buffersize, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
        private static extern unsafe GBMarshalHelper.gb_streetpoints* _interop_GeoBaseLookupStreetPoints(FeatureInfo linkid, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static unsafe GBMarshalHelper.gb_streetpoints* GeoBaseLookupStreetPoints(FeatureInfo linkid)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBMarshalHelper.gb_streetpoints* _retval_ = default(GBMarshalHelper.gb_streetpoints*);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseLookupStreetPoints(linkid, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseFreeStreetPointsResult(IntPtr tofree, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseFreeStreetPointsResult(IntPtr tofree)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseFreeStreetPointsResult(tofree, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
        private static extern unsafe GBMarshalHelper.NativeLineString* _interop_GeoBaseLookupLinkEnds(FeatureInfo linkid, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static unsafe GBMarshalHelper.NativeLineString* GeoBaseLookupLinkEnds(FeatureInfo linkid)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBMarshalHelper.NativeLineString* _retval_ = default(GBMarshalHelper.NativeLineString*);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseLookupLinkEnds(linkid, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseFreeLinkEndsResult(IntPtr tofree, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseFreeLinkEndsResult(IntPtr tofree)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseFreeLinkEndsResult(tofree, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseEndQuery([DeclareNativeType("QueryHandle*")] IntPtr handle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseEndQuery(IntPtr handle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseEndQuery(handle, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_GeoBaseQueryPolygons([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, ref Rectangle rect, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryPolygons(out IntPtr handle, out IntPtr results, string table, double simpMeters, ref Rectangle rect, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryPolygons(out handle, out results, _table, simpMeters, ref rect, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_GeoBaseQueryLines([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, ref Rectangle rect, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryLines(out IntPtr handle, out IntPtr results, string table, double simpMeters, ref Rectangle rect, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryLines(out handle, out results, _table, simpMeters, ref rect, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }		
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_GeoBaseQueryPoints([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, uint maxPop, ref Rectangle rect, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryPoints(out IntPtr handle, out IntPtr results, string table, uint maxPop, ref Rectangle rect, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryPoints(out handle, out results, _table, maxPop, ref rect, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }		
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern void _interop_GeoBaseQueryPointAddresses([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, ref Rectangle rect, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseQueryPointAddresses(out IntPtr handle, out IntPtr results, ref Rectangle rect)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseQueryPointAddresses(out handle, out results, ref rect, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern void _interop_GeoBaseQueryPointAddressesDisplay([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, ref Rectangle rect, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseQueryPointAddressesDisplay(out IntPtr handle, out IntPtr results, ref Rectangle rect)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseQueryPointAddressesDisplay(out handle, out results, ref rect, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_GeoBaseQueryPolygonsNearest([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, LatLon loc, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryPolygonsNearest(out IntPtr handle, out IntPtr results, string table, double simpMeters, LatLon loc, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryPolygonsNearest(out handle, out results, _table, simpMeters, loc, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_GeoBaseQueryLinesNearest([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, LatLon loc, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryLinesNearest(out IntPtr handle, out IntPtr results, string table, double simpMeters, LatLon loc, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryLinesNearest(out handle, out results, _table, simpMeters, loc, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }		
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_GeoBaseQueryPointsNearest([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, uint maxPop, double maxDistanceMeters, LatLon loc, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryPointsNearest(out IntPtr handle, out IntPtr results, string table, uint maxPop, double maxDistanceMeters, LatLon loc, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryPointsNearest(out handle, out results, _table, maxPop, maxDistanceMeters, loc, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_GeoBaseQueryCustomPolygonsOffsets([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, uint fileNum, uint[] offsets, int count, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryCustomPolygonsOffsets(out IntPtr handle, out IntPtr results, string table, double simpMeters, uint fileNum, uint[] offsets, int count, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryCustomPolygonsOffsets(out handle, out results, _table, simpMeters, fileNum, offsets, count, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_GeoBaseQueryCustomLinesOffsets([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, uint fileNum, uint[] offsets, int count, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryCustomLinesOffsets(out IntPtr handle, out IntPtr results, string table, double simpMeters, uint fileNum, uint[] offsets, int count, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryCustomLinesOffsets(out handle, out results, _table, simpMeters, fileNum, offsets, count, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_GeoBaseQueryCustomPointsOffsets([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, uint fileNum, uint[] offsets, int count, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryCustomPointsOffsets(out IntPtr handle, out IntPtr results, string table, uint fileNum, uint[] offsets, int count, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryCustomPointsOffsets(out handle, out results, _table, fileNum, offsets, count, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseQueryRampEnds([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, ref Rectangle rect, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseQueryRampEnds(out IntPtr handle, out IntPtr results, ref Rectangle rect)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseQueryRampEnds(out handle, out results, ref rect, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern void _interop_GeoBaseQueryConstraintsAtPoint([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkConstraintData**")] out IntPtr results, LatLon startLoc, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseQueryConstraintsAtPoint(out IntPtr handle, out IntPtr results, LatLon startLoc)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseQueryConstraintsAtPoint(out handle, out results, startLoc, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll)]
		private static extern unsafe void _interop_GeoBaseQueryLabels([DeclareNativeType("QueryHandle*")] out IntPtr handle, [DeclareNativeType("LinkedList<NativeFeature*>*")] out IntPtr results, byte* _table, double simpMeters, ref Rectangle rect, [DeclareNativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void GeoBaseQueryLabels(out IntPtr handle, out IntPtr results, string table, double simpMeters, ref Rectangle rect, IntPtr cancelHandle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _table = System.Text.Encoding.UTF8.GetBytes(table + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_GeoBaseQueryLabels(out handle, out results, _table, simpMeters, ref rect, cancelHandle, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe IntPtr _interop_GeoBaseParseRegionalSpeedProfile([DeclareNativeType("const char*")] byte* _jsonProfile, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static IntPtr GeoBaseParseRegionalSpeedProfile(string jsonProfile)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    fixed (byte* _jsonProfile = System.Text.Encoding.UTF8.GetBytes(jsonProfile + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _retval_ = _interop_GeoBaseParseRegionalSpeedProfile(_jsonProfile, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseFreeRegionalSpeedProfile([DeclareNativeType("void*")] IntPtr nativeProfile, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseFreeRegionalSpeedProfile(IntPtr nativeProfile)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseFreeRegionalSpeedProfile(nativeProfile, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll)]
		private static extern unsafe ushort _interop_GeoBaseSoundEx([DeclareNativeType("const utf8char*")] byte* _input, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static ushort GeoBaseSoundEx(string input)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    ushort _retval_ = default(ushort);
                    fixed (byte* _input = System.Text.Encoding.UTF8.GetBytes(input + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _retval_ = _interop_GeoBaseSoundEx(_input, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern int _interop_NormalizedStrcmp([DeclareNativeType("const utf8char*")] IntPtr strOne, [DeclareNativeType("const utf8char*")] IntPtr strTwo, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int NormalizedStrcmp(IntPtr strOne, IntPtr strTwo)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_NormalizedStrcmp(strOne, strTwo, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll)]
		private static extern unsafe uint _interop_GeoBaseHashString([DeclareNativeType("const char*")] byte* _input, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static uint GeoBaseHashString(string input)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    uint _retval_ = default(uint);
                    fixed (byte* _input = System.Text.Encoding.UTF8.GetBytes(input + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _retval_ = _interop_GeoBaseHashString(_input, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern IntPtr _interop_GBToStringPointer([DeclareNativeType("gb_string")] GBMarshalHelper.gb_string pointer, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GBToStringPointer(GBMarshalHelper.gb_string pointer)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GBToStringPointer(pointer, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_LatLontoXY([DeclareNativeType("POINT_TYPE")] out System.Drawing.PointF p, uint lat, uint lon, [MarshalAs(UnmanagedType.Bool)] bool forReal, ref MapQuery info, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void LatLontoXY(out System.Drawing.PointF p, uint lat, uint lon, bool forReal, ref MapQuery info)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_LatLontoXY(out p, lat, lon, forReal, ref info, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_LatLonDegreesToXY([DeclareNativeType("POINT_TYPE")] out System.Drawing.PointF p, double lat, double lon, [MarshalAs(UnmanagedType.Bool)] bool forReal, ref MapQuery info, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void LatLonDegreesToXY(out System.Drawing.PointF p, double lat, double lon, bool forReal, ref MapQuery info)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_LatLonDegreesToXY(out p, lat, lon, forReal, ref info, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern int _interop_GBMaskTry([DeclareNativeType("Mask*")] IntPtr masker, int x, int y, int width, int height, int buffer, double angle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int GBMaskTry(IntPtr masker, int x, int y, int width, int height, int buffer, double angle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GBMaskTry(masker, x, y, width, height, buffer, angle, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBMaskPlace([DeclareNativeType("Mask*")] IntPtr masker, int x, int y, int width, int height, int buffer, double angle, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBMaskPlace(IntPtr masker, int x, int y, int width, int height, int buffer, double angle)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBMaskPlace(masker, x, y, width, height, buffer, angle, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern IntPtr _interop_GBCreateMask(int x, int y, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GBCreateMask(int x, int y)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GBCreateMask(x, y, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBDestroyMask([DeclareNativeType("Mask*")] IntPtr mask, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBDestroyMask(IntPtr mask)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBDestroyMask(mask, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBResetMask([DeclareNativeType("Mask*")] IntPtr mask, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBResetMask(IntPtr mask)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBResetMask(mask, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_GBCreateAuxiliaryMapper([DeclareNativeType("gbmap_t*")] IntPtr mapper_data, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GBCreateAuxiliaryMapper(IntPtr mapper_data)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GBCreateAuxiliaryMapper(mapper_data, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern int _interop_GBGetAuxStreetLayer([DeclareNativeType("gbmap_t*")] IntPtr mapper_data, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int GBGetAuxStreetLayer(IntPtr mapper_data)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GBGetAuxStreetLayer(mapper_data, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBFreeMapper([DeclareNativeType("gbmap_t*")] IntPtr map, [MarshalAs(UnmanagedType.Bool)] bool disposing, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBFreeMapper(IntPtr map, bool disposing)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBFreeMapper(map, disposing, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBFreeUp([DeclareNativeType("gbmap_t*")] IntPtr mapper, MapperFreeUpMode freeUpMode, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBFreeUp(IntPtr mapper, MapperFreeUpMode freeUpMode)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBFreeUp(mapper, freeUpMode, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBFreeVectorMapper([DeclareNativeType("gbvectormap_t*")] IntPtr map, [MarshalAs(UnmanagedType.Bool)] bool disposing, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBFreeVectorMapper(IntPtr map, bool disposing)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBFreeVectorMapper(map, disposing, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBFreeUpVectorMapper([DeclareNativeType("gbvectormap_t*")] IntPtr mapper, MapperFreeUpMode freeUpMode, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBFreeUpVectorMapper(IntPtr mapper, MapperFreeUpMode freeUpMode)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBFreeUpVectorMapper(mapper, freeUpMode, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBDoBlt([DeclareNativeType("HWND")] IntPtr hwnd, [DeclareNativeType("gbmap_t*")] IntPtr mapper, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBDoBlt(IntPtr hwnd, IntPtr mapper)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBDoBlt(hwnd, mapper, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_GeoBaseVMCreate(byte[] bytecodes, int len, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GeoBaseVMCreate(byte[] bytecodes, int len)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseVMCreate(bytecodes, len, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseVMDestroy([DeclareNativeType("MdlVm*")] IntPtr hVM, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseVMDestroy(IntPtr hVM)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseVMDestroy(hVM, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_GeoBaseVMGetTimeMeasurements([DeclareNativeType("MdlVm*")] IntPtr hVM, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GeoBaseVMGetTimeMeasurements(IntPtr hVM)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseVMGetTimeMeasurements(hVM, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern int _interop_GeoBaseWarningCount([DeclareNativeType("MdlVm*")] IntPtr hVM, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int GeoBaseWarningCount(IntPtr hVM)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseWarningCount(hVM, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern unsafe char** _interop_GeoBaseGetWarnings([DeclareNativeType("MdlVm*")] IntPtr hVM, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static unsafe char** GeoBaseGetWarnings(IntPtr hVM)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    char** _retval_ = default(char**);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseGetWarnings(hVM, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_SetGetPostcodeSplitterFunction(Postcoder.SplitterFunc func, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void SetGetPostcodeSplitterFunction(Postcoder.SplitterFunc func)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_SetGetPostcodeSplitterFunction(func, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe IntPtr _interop_GBFS_Open([DeclareNativeType("const char*")] byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static IntPtr GBFS_Open(string filename)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    fixed (byte* _filename = System.Text.Encoding.UTF8.GetBytes(filename + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _retval_ = _interop_GBFS_Open(_filename, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBFS_Close([DeclareNativeType("GBFSFileHandle*")] IntPtr file, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBFS_Close(IntPtr file)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBFS_Close(file, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern uint _interop_GBFS_Read([DeclareNativeType("GBFSFileHandle*")] IntPtr file, [DeclareNativeType("byte*")] IntPtr data, uint bytes, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static uint GBFS_Read(IntPtr file, IntPtr data, uint bytes)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    uint _retval_ = default(uint);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GBFS_Read(file, data, bytes, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GBFS_Seek([DeclareNativeType("GBFSFileHandle*")] IntPtr file, uint amount, int from, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GBFS_Seek(IntPtr file, uint amount, int from)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GBFS_Seek(file, amount, from, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern uint _interop_GBFS_Tell([DeclareNativeType("GBFSFileHandle*")] IntPtr file, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static uint GBFS_Tell(IntPtr file)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    uint _retval_ = default(uint);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GBFS_Tell(file, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe uint _interop_GBFS_FileExists([DeclareNativeType("const char*")] byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static uint GBFS_FileExists(string filename)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    uint _retval_ = default(uint);
                    fixed (byte* _filename = System.Text.Encoding.UTF8.GetBytes(filename + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _retval_ = _interop_GBFS_FileExists(_filename, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_PointAddressBinary_GetHeader([DeclareNativeType("Allocator*")] IntPtr alloc, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr PointAddressBinary_GetHeader(IntPtr alloc)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_PointAddressBinary_GetHeader(alloc, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_PointAddressBinary_GetLinkRecord([DeclareNativeType("Allocator*")] IntPtr alloc, [DeclareNativeType("LINKID")] ulong linkId, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr PointAddressBinary_GetLinkRecord(IntPtr alloc, ulong linkId)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_PointAddressBinary_GetLinkRecord(alloc, linkId, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_PointAddressBinary_GetLinkIds([DeclareNativeType("Allocator*")] IntPtr alloc, uint startOffset, int pageSize, out int count, out uint nextPageOffset, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr PointAddressBinary_GetLinkIds(IntPtr alloc, uint startOffset, int pageSize, out int count, out uint nextPageOffset)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_PointAddressBinary_GetLinkIds(alloc, startOffset, pageSize, out count, out nextPageOffset, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_PointAddressBinary_GetAddressTrieLevel([DeclareNativeType("Allocator*")] IntPtr alloc, uint startOffset, out int valueCount, out int childCount, [DeclareNativeType("LINKID*")] out IntPtr values, [DeclareNativeType("AddressTrieChild*")] out IntPtr children, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void PointAddressBinary_GetAddressTrieLevel(IntPtr alloc, uint startOffset, out int valueCount, out int childCount, out IntPtr values, out IntPtr children)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_PointAddressBinary_GetAddressTrieLevel(alloc, startOffset, out valueCount, out childCount, out values, out children, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern int _interop_PointAddressBinary_IsPossibleStreetNumber([DeclareNativeType("Allocator*")] IntPtr alloc, [DeclareNativeType("IRepository*")] IntPtr repos, [DeclareNativeType("utf8char*")] byte[] streetNumber, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int PointAddressBinary_IsPossibleStreetNumber(IntPtr alloc, IntPtr repos, byte[] streetNumber)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_PointAddressBinary_IsPossibleStreetNumber(alloc, repos, streetNumber, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }  
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern uint _interop_GeoBaseGetVersion(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static uint GeoBaseGetVersion()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    uint _retval_ = default(uint);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseGetVersion(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_InitLogFunction([MarshalAs(UnmanagedType.FunctionPtr)] DebugLog.DebugLogCallback logCb, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void InitLogFunction(DebugLog.DebugLogCallback logCb)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_InitLogFunction(logCb, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_RegisterStackExtractor([MarshalAs(UnmanagedType.FunctionPtr)] GBMarshalHelper.ExtractStackDelegate f, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void RegisterStackExtractor(GBMarshalHelper.ExtractStackDelegate f)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_RegisterStackExtractor(f, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_GeoBaseQueryAddressRanges(FeatureInfo street, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GeoBaseQueryAddressRanges(FeatureInfo street)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseQueryAddressRanges(street, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseQueryAddressRangesCleanup([DeclareNativeType("AddressRangeInfo*")] IntPtr info, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseQueryAddressRangesCleanup(IntPtr info)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseQueryAddressRangesCleanup(info, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GetOffsetSeconds(ref TimeZone timezone, [DeclareNativeType("OS_TIME_T")] long atTime, [DeclareNativeType("OS_TIME_T")] out long result, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetOffsetSeconds(ref TimeZone timezone, long atTime, out long result)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetOffsetSeconds(ref timezone, atTime, out result, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseTimeZoneGetTimeZoneDetails(int file_no, int tznum, out TimeZone tzInfo, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseTimeZoneGetTimeZoneDetails(int file_no, int tznum, out TimeZone tzInfo)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseTimeZoneGetTimeZoneDetails(file_no, tznum, out tzInfo, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_DeleteNativeLineRenderer([DeclareNativeType("NativeLineRenderer*")] IntPtr rend, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void DeleteNativeLineRenderer(IntPtr rend)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_DeleteNativeLineRenderer(rend, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GetStreetBasenames(FeatureInfo fi, ref GBMarshalHelper.Names names, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetStreetBasenames(FeatureInfo fi, ref GBMarshalHelper.Names names)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetStreetBasenames(fi, ref names, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_EnableFilePageCache(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void EnableFilePageCache()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_EnableFilePageCache(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_PageCache_RecreateStaticStreetPageCache(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void PageCache_RecreateStaticStreetPageCache()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_PageCache_RecreateStaticStreetPageCache(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GbPager_DestroyPagerCache(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GbPager_DestroyPagerCache()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GbPager_DestroyPagerCache(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern IntPtr _interop_OpenBKTree([DeclareNativeType("const char*")] IntPtr filename, int file_no, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal static IntPtr OpenBKTree(IntPtr filename, int file_no)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_OpenBKTree(filename, file_no, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_QueryBKTree([DeclareNativeType("BKTreeAndFile*")] IntPtr bktree, [DeclareNativeType("const utf8char*")] IntPtr str, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void QueryBKTree(IntPtr bktree, IntPtr str)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_QueryBKTree(bktree, str, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_CloseBKTree([DeclareNativeType("BKTreeAndFile*")] IntPtr bktree, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void CloseBKTree(IntPtr bktree)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_CloseBKTree(bktree, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern IntPtr _interop_GetBKResultIterator([DeclareNativeType("BKTreeAndFile*")] IntPtr bktree, out GBError delegateError, out IntPtr delegateErrorMessage);


		[HandleProcessCorruptedStateExceptions()]
        internal static IntPtr GetBKResultIterator(IntPtr bktree)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GetBKResultIterator(bktree, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);

                }
                finally
                {

                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern int _interop_BKResultIteratorMoveNext([DeclareNativeType("BKResultIterator*")] IntPtr bktreeiter, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int BKResultIteratorMoveNext(IntPtr bktreeiter)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_BKResultIteratorMoveNext(bktreeiter, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_BKResultGetResult([DeclareNativeType("BKResultIterator*")] IntPtr bktreeiter, [DeclareNativeType("const utf8char*")] out IntPtr str, out uint numitems, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void BKResultGetResult(IntPtr bktreeiter, out IntPtr str, out uint numitems)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_BKResultGetResult(bktreeiter, out str, out numitems, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
        private static extern unsafe void _interop_BKResultGetResultItems([DeclareNativeType("BKResultIterator*")] IntPtr bktreeiter, void* _items, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
        internal unsafe static void BKResultGetResultItems(IntPtr bktreeiter, uint* items)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    void* _items = items;
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_BKResultGetResultItems(bktreeiter, _items, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}		
		[DllImport(pinvokeDll)]
		private static extern void _interop_FreeBKResultIterator([DeclareNativeType("BKResultIterator*")] IntPtr bktreeiter, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void FreeBKResultIterator(IntPtr bktreeiter)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_FreeBKResultIterator(bktreeiter, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_DdgcSplitChars(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr DdgcSplitChars()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_DdgcSplitChars(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern void _interop_stripAccentsUtf32([DeclareNativeType("uint32*")] IntPtr in_u32str, [DeclareNativeType("uint32*")] IntPtr out_u32str, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void stripAccentsUtf32(IntPtr in_u32str, IntPtr out_u32str)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_stripAccentsUtf32(in_u32str, out_u32str, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
        [DllImport(pinvokeDll)]
        private static extern int _interop_GetGlobalWaitingThreadsCount(out GBError delegateError, out IntPtr delegateErrorMessage);


		[HandleProcessCorruptedStateExceptions()]
        internal static int GetGlobalWaitingThreadsCount()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GetGlobalWaitingThreadsCount(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		private static extern unsafe void _interop_SetLoggingFolder([DeclareNativeType("const char*")] byte* _folder, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal unsafe static void SetLoggingFolder(string folder)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    fixed (byte* _folder = System.Text.Encoding.UTF8.GetBytes(folder + '\0'))
                    {
                        GBError _delegateError_;
                        IntPtr _delegateErrorMessage_;
                        _interop_SetLoggingFolder(_folder, out _delegateError_, out _delegateErrorMessage_);
                        Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    }
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern int _interop_DeleteHBITMAP([DeclareNativeType("HBITMAP")] IntPtr bitmap, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int DeleteHBITMAP(IntPtr bitmap)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_DeleteHBITMAP(bitmap, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);

                }
                finally
                {

                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_Blit([DeclareNativeType("HBITMAP")] IntPtr src, [DeclareNativeType("HDC")] IntPtr dst, int width, int height, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void Blit(IntPtr src, IntPtr dst, int width, int height)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_Blit(src, dst, width, height, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GetAllocatorInformation(GetAllocInfoDelegate sendAllocInfo, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetAllocatorInformation(GetAllocInfoDelegate sendAllocInfo)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetAllocatorInformation(sendAllocInfo, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
		[DllImport(pinvokeDll)]
		private static extern void _interop_GetTrackedAllocs(GetTrackedAllocDelegate trackedAllocDelegate, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetTrackedAllocs(GetTrackedAllocDelegate trackedAllocDelegate)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetTrackedAllocs(trackedAllocDelegate, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GetLinkExtraData(FeatureInfo streetOffset, uint linkNo, out LinkExtraData extraData, out GBError delegateError, out IntPtr delegateErrorMessage);


		[HandleProcessCorruptedStateExceptions()]
		internal static void GetLinkExtraData(FeatureInfo streetOffset, uint linkNo, out LinkExtraData extraData)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetLinkExtraData(streetOffset, linkNo, out extraData, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
		[DllImport(pinvokeDll)]
		private static extern void _interop_LoadPng([DeclareNativeType("const char*")] IntPtr filename, out int width, out int height, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void LoadPng(IntPtr filename, out int width, out int height)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_LoadPng(filename, out width, out height, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_InflatePngRaw([DeclareNativeType("const char*")] IntPtr filename, out int width, out int height, [DeclareNativeType("byte*")] out IntPtr bitmap, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void InflatePngRaw(IntPtr filename, out int width, out int height, out IntPtr bitmap)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_InflatePngRaw(filename, out width, out height, out bitmap, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern IntPtr _interop_GeoBase_Util_SanityCheckStructUnpacking(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr GeoBase_Util_SanityCheckStructUnpacking()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBase_Util_SanityCheckStructUnpacking(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern IntPtr _interop_CreateNameInformation(int fileNo, uint rawOffset, out GBError delegateError, out IntPtr delegateErrorMessage);

        [HandleProcessCorruptedStateExceptions()]
		internal static IntPtr CreateNameInformation(int fileNo, uint rawOffset)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_CreateNameInformation(fileNo, rawOffset, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern void _interop_DeleteNameInformation([DeclareNativeType("NameInformation*")] IntPtr ni, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void DeleteNameInformation(IntPtr ni)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_DeleteNameInformation(ni, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern void _interop_GetMoreNameInformation([DeclareNativeType("NameInformation*")] IntPtr ni, out GBMarshalHelper.gb_name_info mni, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetMoreNameInformation(IntPtr ni, out GBMarshalHelper.gb_name_info mni)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetMoreNameInformation(ni, out mni, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern void _interop_GetNormalizedString(int fileNo, [DeclareNativeType("const char*")] IntPtr input, [DeclareNativeType("char*")] IntPtr output, uint outputLength, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetNormalizedString(int fileNo, IntPtr input, IntPtr output, uint outputLength)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetNormalizedString(fileNo, input, output, outputLength, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern void _interop_GetNormalizedStringSet(int fileNo, [DeclareNativeType("const char*")] IntPtr input, [DeclareNativeType("char*")] IntPtr output, uint outputLength, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GetNormalizedStringSet(int fileNo, IntPtr input, IntPtr output, uint outputLength)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GetNormalizedStringSet(fileNo, input, output, outputLength, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern IntPtr _interop_CreateWordLevenshtein([DeclareNativeType("const char*")] IntPtr query, int maxEditDistance, int missingWordCost, int extraWordCost, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static IntPtr CreateWordLevenshtein(IntPtr query, int maxEditDistance, int missingWordCost, int extraWordCost)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    IntPtr _retval_ = default(IntPtr);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_CreateWordLevenshtein(query, maxEditDistance, missingWordCost, extraWordCost, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern int _interop_WordLevenshteinGetDistance([DeclareNativeType("WordLevenshtein*")] IntPtr lev, [DeclareNativeType("const char*")] IntPtr test, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int WordLevenshteinGetDistance(IntPtr lev, IntPtr test)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_WordLevenshteinGetDistance(lev, test, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern void _interop_FreeWordLevenshtein([DeclareNativeType("WordLevenshtein*")] IntPtr lev, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void FreeWordLevenshtein(IntPtr lev)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_FreeWordLevenshtein(lev, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern void _interop_GeoBaseVMInit([DeclareNativeType("MdlVm*")] IntPtr hVM, int[] values, [MarshalAs(UnmanagedType.FunctionPtr)] AddLayerOverlayDelegate layerOverlayDel, float displayScale, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseVMInit(IntPtr hVM, int[] values, AddLayerOverlayDelegate layerOverlayDel, float displayScale)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseVMInit(hVM, values, layerOverlayDel, displayScale, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern void _interop_SetBufferedReadsDisabled(bool isDisabled, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void SetBufferedReadsDisabled(bool isDisabled)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_SetBufferedReadsDisabled(isDisabled, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBase_Filesystem_GBFS_SetDecompressionCacheSize(uint size, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBase_Filesystem_GBFS_SetDecompressionCacheSize(uint size)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBase_Filesystem_GBFS_SetDecompressionCacheSize(size, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
		}
		[DllImport(pinvokeDll)]
		private static extern void _interop_GeoBase_Filesystem_GBFS_EnableProfiling(out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBase_Filesystem_GBFS_EnableProfiling()
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBase_Filesystem_GBFS_EnableProfiling(out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
        private static extern void _interop_GeoBase_Filesystem_GBFS_Decompress([DeclareNativeType("const char*")] byte[] source, [DeclareNativeType("char*")] byte[] dest, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBase_Filesystem_GBFS_Decompress(byte[] source, byte[] dest)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBase_Filesystem_GBFS_Decompress(source, dest, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern int _interop_GeoBaseGetCorrectedLocationPoints(FeatureInfo featureInfo, LatLon tentativeLocation, int streetNumber, out LatLon location, out LatLon intersection, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static int GeoBaseGetCorrectedLocationPoints(FeatureInfo featureInfo, LatLon tentativeLocation, int streetNumber, out LatLon location, out LatLon intersection)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    int _retval_ = default(int);
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _retval_ = _interop_GeoBaseGetCorrectedLocationPoints(featureInfo, tentativeLocation, streetNumber, out location, out intersection, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return _retval_;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern void _interop_GeoBase_ReverseGeoCoder_Utils_GetDistanceToStreet(FeatureInfo featureInfo, LatLon point, [DeclareNativeType("int64")] out long distance, [DeclareNativeType("LINKID")] out ulong closestLinkId, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBase_ReverseGeoCoder_Utils_GetDistanceToStreet(FeatureInfo featureInfo, LatLon point, out long distance, out ulong closestLinkId)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBase_ReverseGeoCoder_Utils_GetDistanceToStreet(featureInfo, point, out distance, out closestLinkId, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern void _interop_GeoBaseGetDistanceToLinkWithNumber(FeatureInfo featureInfo, LatLon point, uint streetNumber, [DeclareNativeType("int64")] out long distanceToLinkWithNumber, [DeclareNativeType("LINKID")] out ulong linkIdWithStreetNumber, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBaseGetDistanceToLinkWithNumber(FeatureInfo featureInfo, LatLon point, uint streetNumber, out long distanceToLinkWithNumber, out ulong linkIdWithStreetNumber)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBaseGetDistanceToLinkWithNumber(featureInfo, point, streetNumber, out distanceToLinkWithNumber, out linkIdWithStreetNumber, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        [DllImport(pinvokeDll)]
		private static extern void _interop_GeoBase_Util_GetXXHash64Value([DeclareNativeType("void*")] IntPtr ptr, [DeclareNativeType("uint64")] ulong size, [DeclareNativeType("uint64")] ulong seed, [DeclareNativeType("uint64")] out ulong hashValue, out GBError delegateError, out IntPtr delegateErrorMessage);

		
		[HandleProcessCorruptedStateExceptions()]
		internal static void GeoBase_Util_GetXXHash64Value(IntPtr ptr, ulong size, ulong seed, out ulong hashValue)
		{
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError _delegateError_;
                    IntPtr _delegateErrorMessage_;
                    _interop_GeoBase_Util_GetXXHash64Value(ptr, size, seed, out hashValue, out _delegateError_, out _delegateErrorMessage_);
                    Error.HandleError(_delegateError_, _delegateErrorMessage_);
                    return;
                }
                catch (AccessViolationException e)
                {
                    throw new AccessViolationException(e.Message);
                }
                finally
                {
                }
            }
            else
            {
                throw Settings.LoadError;
            }
        }
        #endregion //Private stuff
    }

	
}
