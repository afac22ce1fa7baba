using System.Linq;

namespace Zennetia.GeoBase
{
  /// <summary>
  /// Generated from /regress/tpoolslib/opcodes.h - don't modify manually.
  /// </summary>
  public enum TimeUnit
  {
    /// <summary>
    /// Each value is a single bit at 0x10000 or above, the same scale as the high parts of
    /// SpeedUnit.
    /// </summary>
    SECOND = 0x00010000,
    MINUTE = 0x00020000,
    HOUR = 0x00040000,
  }
}
