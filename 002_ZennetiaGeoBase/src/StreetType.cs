using System;
using System.Linq;

namespace Zennetia.GeoBase {
  /// <summary>
  /// Generated from /regress/repositories/repository.c - don't modify manually.
  /// </summary>
  [Flags]
  public enum StreetType {
    /// <summary>
    /// Flags that can be OR'd, for example 3 for SUPER_HWY plus MJR_HWY. ALL (255) sets every bit.
    /// </summary>
    SUPER_HWY = 1,
    MJR_HWY = 2,
    SEC_HWY = 4,
    ART_RDS = 8,
    STREETS = 16,
    ALL = 255
  }
}
