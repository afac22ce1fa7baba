namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Success is value 0, so a default value means no error. Only RetryableNow calls for an
    /// immediate retry.
    /// </summary>
    public enum CommErrorRetryType
    {
        /// <summary>
        /// No comm errors
        /// </summary>
        Success,

        /// <summary>
        /// Error in request and should not be retried
        /// </summary>
        BadRequest,

        /// <summary>
        /// Retry later after OOM
        /// </summary>
        NotRetryableNow,

        /// <summary>
        /// Retry now 
        /// </summary>
        RetryableNow
    }

}
