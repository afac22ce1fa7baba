/*
 * Values rise as the priority names fall, with Download at 3 after LowPriority.
 */
namespace Zennetia.Navigation.Comms
{
    public enum RequestPriority
    {
        HighPriority = 0,
        MediumPriority = 1,
        LowPriority = 2,
        Download = 3,
    }
}
