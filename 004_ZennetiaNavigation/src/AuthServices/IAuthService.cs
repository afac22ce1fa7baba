/*
 * Start and stop lifecycle with a started check and a query for automatic token refresh.
 */
namespace Zennetia.Navigation.AuthServices
{
    public interface IAuthService
    {
        void Start();
        void Stop();
        void Dispose();
        bool IsStarted();
        bool CanAutoRefreshTDEToken();
    }
}
