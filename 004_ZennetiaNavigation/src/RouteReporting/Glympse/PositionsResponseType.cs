/*
 * Possible results of a positions update: success, expired token, or any other failure.
 */
namespace Zennetia.Navigation.RouteReporting.Glympse
{
    public enum PositionsResponseType
    {
        Success,
        TokenExpired,
        OtherFailure
    }
}
