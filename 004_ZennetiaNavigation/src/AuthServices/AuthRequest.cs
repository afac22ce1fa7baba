using System;
using Zennetia.Navigation.Event;

namespace Zennetia.Navigation.AuthServices
{
    /// <summary>
    /// Asks the auth services, over the event bus, to sign a driver in; the answer comes back as
    /// a LoginResult naming this request.
    /// </summary>
    public class AuthRequest : EventBusRequest
    {
        public AuthRequest(string username, string password, object requester)
        {
            Username = username;
            Password = password;
            Requester = requester;
        }

        public Guid RequestId { get; } = Guid.NewGuid();

        public string Username { get; }

        public string Password { get; }

        /// <summary>The server location chosen on the region page; null: found by discovery.</summary>
        public Region? Region { get; set; }

        /// <summary>Who asked: the login page's view model, the region page, an app request.</summary>
        public object Requester { get; }
    }

    /// <summary>A sign-in of an OT driver (from the change-user or settings page).</summary>
    public class AuthRequestOTDriver : AuthRequest
    {
        public AuthRequestOTDriver(string username, string password, object requester) : base(username, password, requester)
        {
        }
    }

    /// <summary>The answer to an AuthRequest.</summary>
    public class LoginResult : IEventBusReply
    {
        public LoginResult(AuthRequest authRequest, LoginResultType resultType, string errorMessageTitle = "", string fullMessage = "")
        {
            AuthRequest = authRequest;
            ResultType = resultType;
            ErrorMessageTitle = errorMessageTitle;
            FullMessage = fullMessage;
        }

        public AuthRequest AuthRequest { get; }

        public LoginResultType ResultType { get; }

        public string ErrorMessageTitle { get; }

        public string FullMessage { get; }

        EventBusRequest IEventBusReply.Request => AuthRequest;

        public bool EndOfStream => true;
    }

    /// <summary>The server locations where a username is known.</summary>
    public class UserDiscoveryResult
    {
        public UserDiscoveryResult(string username, Region[] locations)
        {
            Username = username;
            Locations = locations;
        }

        public string Username { get; }

        public Region[] Locations { get; }
    }
}
