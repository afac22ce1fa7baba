using System;
using LanguageExt;
using Zennetia.Navigation.Event;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// What the GeoStream repository proxy knows, as an immutable value: whether the online
    /// repository is switched on, the repository built (if any), its auth token and whether that
    /// is still good, the settings request awaited for a new token, and the last failed build.
    /// </summary>
    public class GeoStreamRepositoryState
    {
        /// <summary>When a failed build may be tried again.</summary>
        public class CreationInfo
        {
            public CreationInfo(DateTime tryAgainAfter)
            {
                TryAgainAfter = tryAgainAfter;
            }

            public DateTime TryAgainAfter { get; }
        }

        GeoStreamRepositoryState()
        {
        }

        public bool IsEnabled { get; private set; }

        public Option<object> Repository { get; private set; } = None;

        public Option<string> Token { get; private set; } = None;

        public bool IsTokenValid { get; private set; } = true;

        public Option<RequestInfo> SettingsRefreshRequest { get; private set; } = None;

        public Option<CreationInfo> LastCreationInfo { get; private set; } = None;

        public static GeoStreamRepositoryState Empty() => new GeoStreamRepositoryState();

        GeoStreamRepositoryState With(Action<GeoStreamRepositoryState> change)
        {
            var next = (GeoStreamRepositoryState)MemberwiseClone();
            change(next);
            return next;
        }

        public GeoStreamRepositoryState Enable() => With(s => s.IsEnabled = true);

        public GeoStreamRepositoryState Disable() => With(s =>
        {
            s.IsEnabled = false;
            s.Repository = None;
        });

        /// <summary>The token went bad; the settings request that will bring a new one is awaited.</summary>
        public GeoStreamRepositoryState InvalidateToken(RequestInfo request) => With(s =>
        {
            s.IsTokenValid = false;
            s.SettingsRefreshRequest = Some(request);
        });

        /// <summary>The token went bad and no request for a new one is made now.</summary>
        public GeoStreamRepositoryState InvalidateTokenWithNoRequestChange() => With(s => s.IsTokenValid = false);

        /// <summary>The settings request got no answer: the token stays bad, a new request may be made.</summary>
        public GeoStreamRepositoryState TokenRefreshTimedOut() => With(s => s.SettingsRefreshRequest = None);

        /// <summary>The settings brought a token (and whether the online repository is on).</summary>
        public GeoStreamRepositoryState SettingsRefreshWithToken(string token, bool isEnabled) => With(s =>
        {
            s.Token = Optional(token);
            s.IsTokenValid = !string.IsNullOrEmpty(token);
            s.SettingsRefreshRequest = None;
            s.IsEnabled = isEnabled;
        });

        /// <summary>The token in the preferences is the one to use; a changed one is taken as good.</summary>
        public GeoStreamRepositoryState UpdateToken(string token) => With(s =>
        {
            if (s.Token.Match(t => t != token, () => true)) s.IsTokenValid = !string.IsNullOrEmpty(token);
            s.Token = Optional(token);
        });

        public GeoStreamRepositoryState BeginRecreation() => With(s => s.Repository = None);

        public GeoStreamRepositoryState WithThisRepository(Option<object> repository) => With(s =>
        {
            s.Repository = repository;
            if (repository.IsSome) s.LastCreationInfo = None;
        });

        public GeoStreamRepositoryState WithFailedCreation(DateTime tryAgainAfter) => With(s => s.LastCreationInfo = Some(new CreationInfo(tryAgainAfter)));
    }
}
