using System;
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.Navigation.Persistence;

namespace Zennetia.Navigation.Feedback
{
    /// <summary>
    /// One piece of the driver's feedback: what it is about, his words, the place he marked and
    /// its address, the job of the route, when he gave it, and the log lines sent with it.
    /// </summary>
    public class FeedbackModel : IIdentifiable<int>
    {
        [JsonIgnore]
        public int PersistenceId { get; set; }

        [JsonProperty("type")]
        public FeedbackType Type { get; set; }

        [JsonProperty("subtype")]
        public FeedbackSubtype Subtype { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; } = string.Empty;

        [JsonIgnore]
        public LatLon MarkedLocation { get; set; } = LatLon.Empty;

        [JsonProperty("lat", NullValueHandling = NullValueHandling.Ignore)]
        public double? MarkedLatitude
        {
            get => MarkedLocation.IsValid ? MarkedLocation.Lat : null;
            set { if (value.HasValue) MarkedLocation = new LatLon(value.Value, MarkedLocation.IsValid ? MarkedLocation.Lon : 0); }
        }

        [JsonProperty("lon", NullValueHandling = NullValueHandling.Ignore)]
        public double? MarkedLongitude
        {
            get => MarkedLocation.IsValid ? MarkedLocation.Lon : null;
            set { if (value.HasValue) MarkedLocation = new LatLon(MarkedLocation.IsValid ? MarkedLocation.Lat : 0, value.Value); }
        }

        /// <summary>The marked place's address, as JSON.</summary>
        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public string GeocodedLocation { get; set; }

        [JsonProperty("collected")]
        public DateTime LocalTimeCollected { get; set; } = DateTime.Now;

        /// <summary>The job of the route the feedback is about.</summary>
        [JsonProperty("jobId", NullValueHandling = NullValueHandling.Ignore)]
        public string JobId { get; set; }

        [JsonProperty("logs", NullValueHandling = NullValueHandling.Ignore)]
        public string Logs { get; set; }

        /// <summary>Kept because it could not be sent yet; it goes when the server is back.</summary>
        [JsonIgnore]
        public bool IsWaitingToBeSent { get; set; }
    }

    /// <summary>Posted when the driver sends feedback.</summary>
    public class FeedbackSentEvent
    {
    }
}
