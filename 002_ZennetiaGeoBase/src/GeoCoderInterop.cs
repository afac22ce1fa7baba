using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

// ReSharper disable InconsistentNaming

namespace Zennetia.GeoBase
{
	[InteropClass]
	unsafe internal class GeoCoderInterop
	{
#if MACOS
const string pinvokeDll = "libgeobase.dylib";
#else
		const string pinvokeDll = "libgeobase.so";
#endif

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern void _interop_internalManagedGetPointFromNum(FeatureInfo featureInfo, int number, [DeclareNativeType("const utf8char*")]byte* _streetNumberFull, [DeclareNativeType("utf8char*")]IntPtr matchedStreetNumber, int matchBufferLength, ref LatLon result, ref LatLon intersection, ref int linkIndex, out GBError delegateError, out IntPtr delegateErrorMessage);
      
		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern void _interop_internalManagedGetPointFromMileMarker(int fileNo, int fileOffset, double startMileMarker, double endMileMarker, double mileMarkerNumber, ref LatLon result, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern int _interop_AreNeighbours(void* _searchFiles, [DeclareNativeType("const utf8char*")]byte* _city1, [DeclareNativeType("const utf8char*")]byte* _city2, Country cntry, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern int _interop_GetCityLocation([DeclareNativeType("Allocator*")]IntPtr allocator, void* _searchFiles, byte* _name, byte* _state, Country country, ref LatLon point, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern int _interop_GetCityLocationWithinBounds([DeclareNativeType("Allocator*")]IntPtr allocator, void* _searchFiles, byte* _name, byte* _state, Country country, ref LatLon point, ref Rectangle bounds, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern int _interop_GeoBaseGeocode([DeclareNativeType("Allocator*")]IntPtr allocator, ref gb_geocode_addr address, void* _searchFiles, void* _result, SEARCH_TYPE search_type, int requestId, [DeclareNativeType("int*")]IntPtr currentRequestId, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern CountryFileStructure _interop_GeoBaseGetFileType(int file_no, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern int _interop_LookForCity([DeclareNativeType("const utf8char*")]byte* _name, int[] searchFiles, Country country, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr _interop_CreateGeocoderAllocator(out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern void _interop_DeleteGeocoderAllocator([DeclareNativeType("Allocator*")]IntPtr allocator, out GBError delegateError, out IntPtr delegateErrorMessage);

		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern int _interop_GetSideOfStreetForNumber(FeatureInfo streetOffset, uint number, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		[DllImport(pinvokeDll, CallingConvention = CallingConvention.Cdecl)]
		static extern void _interop_ApproximateLocationForInvalidStreetNumber(uint fileNumber, uint[] offsets, int numberOfOffsets, int number, out LatLon intersectionPoint, out LatLon displayPoint, out GBError delegateError, out IntPtr delegateErrorMessage);
		static GeoCoderInterop() { GBInterop.EnsureInitialized(); }

		[HandleProcessCorruptedStateExceptions]
		internal static void internalManagedGetPointFromNum(FeatureInfo featureInfo, int number, string streetNumberFull, IntPtr matchedStreetNumber, int matchBufferLength, ref LatLon result, ref LatLon intersection, ref int linkIndex)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				fixed (byte* _streetNumberFull = System.Text.Encoding.UTF8.GetBytes(streetNumberFull + "\0"))
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_interop_internalManagedGetPointFromNum(featureInfo, number, _streetNumberFull, matchedStreetNumber, matchBufferLength, ref result, ref intersection, ref linkIndex, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void internalManagedGetPointFromMileMarker(int fileNo, int fileOffset, double startMileMarker, double endMileMarker, double mileMarkerNumber, ref LatLon result)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				GBError delegateError;
				IntPtr delegateErrorMessage;
				_interop_internalManagedGetPointFromMileMarker(fileNo, fileOffset, startMileMarker, endMileMarker, mileMarkerNumber, ref result, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int AreNeighbours(int* searchFiles, string city1, string city2, Country cntry)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				var __result__ = 0;
				var _searchFiles = (void*)searchFiles;
				fixed (byte* _city1 = System.Text.Encoding.UTF8.GetBytes(city1 + "\0"))
				fixed (byte* _city2 = System.Text.Encoding.UTF8.GetBytes(city2 + "\0"))
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					__result__ = _interop_AreNeighbours(_searchFiles, _city1, _city2, cntry, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetCityLocation(IntPtr allocator, int* searchFiles, string name, string state, Country country, ref LatLon point)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				var __result__ = 0;
				var _searchFiles = (void*)searchFiles;
				fixed (byte* _name = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
				fixed (byte* _state = System.Text.Encoding.UTF8.GetBytes(state + "\0"))
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					__result__ = _interop_GetCityLocation(allocator, _searchFiles, _name, _state, country, ref point, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetCityLocationWithinBounds(IntPtr allocator, int* searchFiles, string name, string state, Country country, ref LatLon point, ref Rectangle bounds)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				var __result__ = 0;
				var _searchFiles = (void*)searchFiles;
				fixed (byte* _name = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
				fixed (byte* _state = System.Text.Encoding.UTF8.GetBytes(state + "\0"))
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					__result__ = _interop_GetCityLocationWithinBounds(allocator, _searchFiles, _name, _state, country, ref point, ref bounds, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GeoBaseGeocode(IntPtr allocator, ref gb_geocode_addr address, int* searchFiles, gb_geocode_addr** result, SEARCH_TYPE search_type, int requestId, IntPtr currentRequestId)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				var __result__ = 0;
				var _searchFiles = (void*)searchFiles;
				var _result = (void*)result;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				__result__ = _interop_GeoBaseGeocode(allocator, ref address, _searchFiles, _result, search_type, requestId, currentRequestId, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static CountryFileStructure GeoBaseGetFileType(int file_no)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				var __result__ = CountryFileStructure.Default;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				__result__ = _interop_GeoBaseGetFileType(file_no, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int LookForCity(string name, int[] searchFiles, Country country)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				var __result__ = 0;
				fixed (byte* _name = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					__result__ = _interop_LookForCity(_name, searchFiles, country, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr CreateGeocoderAllocator()
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				IntPtr __result__ = new IntPtr();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				__result__ = _interop_CreateGeocoderAllocator(out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void DeleteGeocoderAllocator(IntPtr allocator)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				GBError delegateError;
				IntPtr delegateErrorMessage;
				_interop_DeleteGeocoderAllocator(allocator, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetSideOfStreetForNumber(FeatureInfo streetOffset, uint number)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				var __result__ = 0;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				__result__ = _interop_GetSideOfStreetForNumber(streetOffset, number, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return __result__;
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}
		
		[HandleProcessCorruptedStateExceptions]
		internal static void ApproximateLocationForInvalidStreetNumber(uint fileNumber, uint[] offsets, int numberOfOffsets, int number, out LatLon intersectionPoint, out LatLon displayPoint)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			
			try
			{
				GBError delegateError;
				IntPtr delegateErrorMessage;
				_interop_ApproximateLocationForInvalidStreetNumber(fileNumber, offsets, numberOfOffsets, number, out intersectionPoint, out displayPoint, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
			}
			catch (AccessViolationException e)
			{
				throw new AccessViolationException(e.Message);
			}
		}
	}
	// END GeoCoderInterop
}
