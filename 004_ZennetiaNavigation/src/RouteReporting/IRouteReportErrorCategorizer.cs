using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>
    /// Categorize common errors to determine whether an error is retryable or not. 
    /// </summary>
    public interface IRouteReportErrorCategorizer
    {
        /// <summary>
        /// Maps a comm error code string onto a CommErrorRetryType.
        /// </summary>
        CommErrorRetryType ErrorCodeCategorize(string commErrorCode);
    }
}
