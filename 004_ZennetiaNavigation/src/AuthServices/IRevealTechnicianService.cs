/*
 * Fetches technician info for a region using an auth token.
 */
namespace Zennetia.Navigation.AuthServices
{
    public interface IRevealTechnicianService
    {
        RevealTechnician FetchTechnicianInfo(Region region, string authToken);
    }
}
