using System;

namespace Zennetia.Navigation.AuthServices
{
    /// <summary>
    /// The outcome of a sign-in at the fleet platform: the token and its expiry, or the error.
    /// </summary>
    public class FleetUserAuthResult
    {
        public FleetUserAuthResult(string token, DateTime tokenExpiry)
        {
            Token = token;
            TokenExpiry = tokenExpiry;
        }

        public FleetUserAuthResult(Exception error)
        {
            Error = error;
        }

        public bool Succeeded => Error == null;

        public string Token { get; }

        public DateTime TokenExpiry { get; }

        public Exception Error { get; }
    }

    // The Reveal and OT platforms' sign-in, licence and configuration answers. No service of
    // theirs is part of this build; the fleet platform's is.

    /// <summary>A Reveal sign-in's outcome.</summary>
    public class RevealAuthResult
    {
    }

    /// <summary>A Reveal user's profile, on which the nav permission rests.</summary>
    public class RevealUserProfile
    {
    }

    /// <summary>A Reveal technician's details.</summary>
    public class RevealTechnician
    {
    }

    /// <summary>The Reveal user configuration.</summary>
    public class RevealUserConfigurationResult
    {
    }

    /// <summary>An OT device's licence state.</summary>
    public class OTDeviceSearchResult
    {
    }

    /// <summary>An OT driver sign-in's outcome.</summary>
    public class OTDriverAuthResult
    {
    }
}
