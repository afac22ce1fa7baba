/*
 * Extra detail for a direction; None is 0.
 */
namespace Zennetia.GeoBase.Navigation
{
    public enum DirectionQualifier
    {
        None,
        TrafficLights,
        EndOfStreet,
    }
}
