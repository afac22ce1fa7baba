/*
 * Immutable snapshot of one finished HTTP request, built from a data task. MapResourceManager
 * reads it to decide on logging and server-info refreshes.
 */
using System;
using Zennetia.Navigation.Comms.Http;

namespace Zennetia.Navigation.Mapping
{
    public class HttpRequestStatus
    {
        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public string Url { get; }

        public string Error { get; }

        public int ResponseCode { get; }

        public HttpRequestStatus(DateTime startTime, DateTime endTime, string url, string error, int responseCode)
        {
            StartTime = startTime;
            EndTime = endTime;
            Url = url;
            Error = error;
            ResponseCode = responseCode;
        }

        public static HttpRequestStatus FromDataTask(IDataTask dataTask)
        {
            // EndTime is the UTC time this snapshot is taken, not a time reported by the task.
            return new HttpRequestStatus(dataTask.StartTime, DateTime.UtcNow, dataTask.Url, dataTask.Error, dataTask.ResponseCode);
        }
    }
}
