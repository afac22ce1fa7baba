using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.TDE;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// The fleet back office (TDE): sign-in, the driver and his settings, alerts, feedback.
    /// </summary>
    public class TdeServer : Server, ITdeServer
    {
        readonly IPreferenceService _preferences;

        /// <summary>
        /// The name is the TDE ServerName as text, the same text RestApiClient looks servers up by.
        /// </summary>
        public TdeServer(Func<string> address, ICommsLayer commsLayer, IPreferenceService preferences)
            : base(Event.ServerName.TDE.ToString(), address, commsLayer)
        {
            _preferences = preferences;
        }

        /// <summary>The server location (region) the driver signs in at; sent with each request.</summary>
        public Region? Region { get; set; }

        public override ImmutableDictionary<string, string> AdditionalQueryParameters()
        {
            // Region is read once, so the null test and the added value agree. "region" is added
            // to the base parameters only when it is set.
            var region = Region;
            return region == null ? base.AdditionalQueryParameters() : base.AdditionalQueryParameters().Add("region", region.ToString());
        }

        public IManageable Login(RequestAsyncCompletedEventHandler<LoginResponse> completionHandler, string username, string password,
            DateTime expiry = new DateTime(), uint expires = 0, bool isHighestPriority = false)
        {
            // expires is always sent, 0 by default.
            var body = new Dictionary<string, object> { { "username", username }, { "password", password }, { "expires", expires } };
            // A default DateTime means no expiry was given. Otherwise the time goes as round-trip
            // UTC text. ToUniversalTime takes an Unspecified time as local.
            if (expiry != default(DateTime)) body["expiry"] = expiry.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
            return Start(completionHandler, HttpMethod.POST, "v1/login", body: body, isHighestPriority: isHighestPriority);
        }

        /// <summary>The server locations (regions) where a username is known.</summary>
        public IManageable DiscoverUser(RequestAsyncCompletedEventHandler<UserDiscoveryResponse> completionHandler, string username)
        {
            return Start(completionHandler, HttpMethod.GET, "v1/users/discovery", new Dictionary<string, string> { { "username", username } });
        }

        /// <summary>The signed-in driver with his settings.</summary>
        public IManageable GetDriver(RequestAsyncCompletedEventHandler<DriversSettings> completionHandler)
        {
            // This answer is not plainly deserialised: DriversSettings reads the text itself,
            // using the preferences.
            return Start(completionHandler, HttpMethod.GET, "v1/driver", read: json => new DriversSettings(json, _preferences));
        }

        public IManageable GetAlerts(RequestAsyncCompletedEventHandler<NavigoAlertResponse> completionHandler, DateTime since)
        {
            // since goes as round-trip UTC text. An Unspecified DateTime is taken as local time.
            return Start(completionHandler, HttpMethod.GET, "v1/alerts",
                new Dictionary<string, string> { { "since", since.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture) } });
        }

        public IManageable SendFeedback(RequestAsyncCompletedEventHandler<string> completionHandler, FeedbackModel feedback)
        {
            // The feedback object is serialised to JSON, and the answer comes back as raw text.
            return Start(completionHandler, HttpMethod.POST, "v1/feedback", body: feedback, read: text => text);
        }
    }
}
