using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
  /// <summary>
  /// Generated from /regress/tpoolslib/rgcmode.h - don't modify manually.
  /// </summary>
  [MakeNativeEnum("rgcmode.h", "ReverseGeoCodeMode", "RGCMode")]
  [Flags]
  public enum ReverseGeoCodeMode
  {
    /// <summary>
    /// This is a flags enum. AllLinks is 0, meaning no filter, and the other bits narrow the
    /// results when combined.
    /// </summary>
    AllLinks = 0,
    MustHaveName = 1,
    RealLinksOnly = 2,
    VehiclesAllowedOnly = 4
  }
}
