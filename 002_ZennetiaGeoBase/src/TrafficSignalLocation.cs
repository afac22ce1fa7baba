using Zennetia.GeoBase.Internal;
using System.Linq;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Generated from trafficSignalLocation.h - don't modify manually.
    /// </summary>
    [MakeNativeEnum("trafficSignalLocation.h", "TrafficSignalLocation", "TrafficSignal_")]
  public enum TrafficSignalLocation { None = 0, NonReference = 1, Reference = 2, Both = 3, }
}
