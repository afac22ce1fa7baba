namespace Zennetia.GeoBase
{
	using System.Linq;
	using Zennetia.GeoBase.Compiler;
	using Zennetia.GeoBase.Navigation;
	using Zennetia.GeoBase.Database;
	using System.Runtime.InteropServices;
	using Zennetia.GeoBase.Internal;
  using Zennetia.GeoBase.Exceptions;
  using Zennetia.GeoBase.Addresses;
  using Zennetia.GeoBase.GeoCoding;

    /// <summary>
    /// Generated from /regress/tpoolslib/source.c - don't modify manually.
    /// </summary>
	  public enum SearchResult
    {
		   /// <summary>
		   /// Members have no explicit values, so they number from 0 in declaration order.
		   /// Inserting a member shifts every later code that is exchanged with native code.
		   /// </summary>
		   SearchCompleted,   // Search completed succesfully
		   SearchCancelled,   // Search cancelled by user
	     TooManyResults,    // Too many responses
		   NothingToSearchFor,// Search text empty
		   /// <summary>
		   /// A search that is already running reports this, so the caller should wait rather than
		   /// start another search.
		   /// </summary>
		   Searching,         // Searching now, don't do it again, wait!
		   FilteringComplete, // Filtering has completed
       Timeout,           // Search timed out
       TooGeneric,        // Search string cannot find specific result
    }

	/// <summary>
	/// Structure to contain points
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct int32_point
	{
		/// <summary>
		/// Sequential layout holds X then Y as two 32-bit ints. The field order must match the
		/// native point struct.
		/// </summary>
		public int X;
		public int Y;
  }

  /// <summary>
  /// Structure to contain street number locations
  /// </summary>
  internal struct StreetNumberLocation {
    /// <summary>
    /// Display and Intersection are two separate positions for the same street number.
    /// </summary>
    public LatLon Display;
    public LatLon Intersection;
  }

  /// <summary>
  /// Generated from streetclass_gen.h - don't modify manually.
  /// </summary>
  [MakeNativeEnum("streetclass_gen.h", "StreetClass", "StreetClass_")]
  internal enum StreetClass
	{
		/// <summary>
		/// The values run from 0 (Super) to 7 (Ferry) and must match the native StreetClass.
		/// </summary>
		Super = 0,
		Major = 1,
		Secondary = 2,
		Arterial = 3,
		Surface = 4,
		Pedestrian = 5,
		Restricted = 6,
		Ferry = 7,
	}


}
