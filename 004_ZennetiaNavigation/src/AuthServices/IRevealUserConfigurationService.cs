/*
 * Fetches a user configuration result; the call takes no arguments.
 */
namespace Zennetia.Navigation.AuthServices
{
    public interface IRevealUserConfigurationService
    {
        RevealUserConfigurationResult FetchConfiguraton();
    }
}
