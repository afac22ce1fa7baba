/*
 * Whether a route failure can be recovered from, cannot be, or is unknown.
 */
namespace Zennetia.Navigation.Routing
{
    public enum RouteFailureRecoverabilityType
    {
        Recoverable,
        NonRecoverable,
        RecoverabilityUnknown
    }
}
