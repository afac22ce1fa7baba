/*
 * Predicate deciding whether a request's exception is an authentication issue that can be fixed.
 */
namespace Zennetia.Navigation.Comms
{
    public delegate bool FuncIsFixableAuthenticationIssue(ICommsRequest req, CommsRequestException exception);
}
