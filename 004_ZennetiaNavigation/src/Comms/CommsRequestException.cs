using System;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// A request that failed: the server answered with an error status, or it was not reached.
    /// </summary>
    public class CommsRequestException : Exception
    {
        public CommsRequestException(CommsRequestError error, string message, int statusCode = 0, string responseBody = null, Exception inner = null)
            : base(message, inner)
        {
            Error = error;
            StatusCode = statusCode;
            ResponseBody = responseBody;
        }

        public CommsRequestError Error { get; }

        /// <summary>The HTTP status, 0 when no answer came.</summary>
        public int StatusCode { get; }

        public string ResponseBody { get; }

        /// <summary>True when the server was not reached at all (down, refused, timed out).</summary>
        public bool IsConnectionFailure => StatusCode == 0;

        public static CommsRequestError ErrorForStatus(int statusCode)
        {
            switch (statusCode)
            {
                case 400: return CommsRequestError.BadRequest;
                case 401: return CommsRequestError.Unauthorized;
                case 403: return CommsRequestError.Forbidden;
                case 404: return CommsRequestError.NotFound;
                case 416: return CommsRequestError.RequestedRangeNotSatisfiable;
                case 429: return CommsRequestError.TooManyRequests;
                case 500: return CommsRequestError.InternalServerError;
                default: return CommsRequestError.Other;
            }
        }
    }
}
