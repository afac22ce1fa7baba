/*
 * Error kinds for a comms request. A blank line sets apart the first six, which share names with
 * HTTP status reasons, from the rest, which cover connection, timeout and other failures and end
 * with Other.
 */
namespace Zennetia.Navigation.Comms
{
    public enum CommsRequestError
    {
        BadRequest,
        Unauthorized,
        Forbidden,
        NotFound,
        TooManyRequests,
        InternalServerError,

        ConnectionFailed,
        Disconnected,
        Expired,
        ValidationFailed,
        Timeout,
        RequestedRangeNotSatisfiable,
        NameResolutionFailure,
        SendFailure,
        ReceiveFailure,
        PipelineFailure,
        KeepAliveFailure,
        UnknownError,
        ConnectionAborted,
        ConnectionRefused,
        ConnectionReset,
        HostNotFound,
        HostUnreachable,
        NetworkUnreachable,
        Other
    }
}
