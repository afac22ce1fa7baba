/*
 * Keeps a lazily built GeoStream repository in step with preferences, login status and auth-token
 * validity, and lets callers run work inside it. All state lives in one GeoStreamRepositoryState
 * value that each transition replaces. Event-bus handlers (preference changes, login, settings
 * responses, request timeouts), the factory's invalid-token callback and the retry timer lead into
 * RecreateRepository or InvalidateTokenCallback. Creation goes through the factory; failures are
 * throttled by the cooldown service and retried on a 15-second timer. Unwrap hands out the
 * repository only while the feature is enabled, the token is valid and no settings refresh is
 * pending, and changes are announced with GeoStreamRepositoryChangedEvent.
 */
using System;
using System.Linq;
using LanguageExt;
using Zennetia.GeoBase.Repositories;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Login;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Logging.Extensions;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Guidance
{
    public class GeoStreamRepositoryProxy : IGeoStreamRepository, IExecuteWithContext
    {
        private readonly IEventBus _eventBus;
        private readonly IGeoStreamRepositoryFactory _factory;
        private readonly IPreferenceService _preferences;
        /// <summary>
        /// Cooldown service that decides whether a token refresh may be requested now and when the
        /// next creation attempt is allowed.
        /// </summary>
        private readonly IGeostreamTokenRefreshCooldown _timeoutCalculator;
        /// <summary>
        /// Fires WhenRetryTimerTicks. It is started after a creation yields nothing and stopped
        /// once a repository exists or the feature is disabled.
        /// </summary>
        private readonly IWorkerThreadTimer _retryTimer;
        private readonly ILoginStatusProvider _loginStatusProvider;

        /// <summary>
        /// Both values are read from preferences on every access, so the factory sees the latest
        /// stored token and URL.
        /// </summary>
        public string AuthToken => _preferences.GeoStreamAuthToken;
        public string Url => _preferences.GeoStreamTileUrl;

        /// <summary>
        /// Each transition method returns a new state, which is assigned back to this field.
        /// </summary>
        private GeoStreamRepositoryState _state;

        private readonly object _lockObject = new object();

        public GeoStreamRepositoryProxy(
            IPreferenceService preferences,
            IEventBus eventBus,
            IGeoStreamRepositoryFactory factory,
            IGeostreamTokenRefreshCooldown timeoutCalculator,
            IWorkerThreadTimer retryTimer,
            ILoginStatusProvider loginStatusProvider)
        {
            _preferences = preferences;
            _factory = factory;
            _timeoutCalculator = timeoutCalculator;
            _retryTimer = retryTimer;
            _loginStatusProvider = loginStatusProvider;
            _retryTimer.Elapsed += WhenRetryTimerTicks;

            _eventBus = eventBus;
            _eventBus.Register(this);

            _state = GeoStreamRepositoryState.Empty();
            // Copies ShouldEnableOffboard into the empty state; passing false suppresses the
            // change event during construction.
            UpdateEnabledState(false);
        }


        /// <inheritdoc />
        public Option<TResult> Execute<TResult>(Func<Option<TResult>> contextAction)
        {
            var repository = Option<Repository>.None;
            // Only the lookup is locked. contextAction runs after the lock is released, so a long
            // action does not block the event handlers or the retry timer that take the same lock.
            lock (_lockObject)
            {
                // Unwrap takes the same lock again, which C# lock allows on one thread. An
                // unwrapped object that is not a Repository counts as no repository.
                repository = Unwrap()
                    .Bind(o => o is Repository r ?(Option<Repository>)r : Option<Repository>.None);
            }

            // With no usable repository the action is skipped and None is returned, so callers
            // cannot tell a disabled feature from a pending token refresh.
            return repository.Match(
                r =>
                {
                    using (new WithRepository(r))
                    {
                        return contextAction();
                    }
                },
                () => Option<TResult>.None);
        }

        /// <inheritdoc />
        public Option<Unit> Execute(Action action)
        {
            var repository = Option<Repository>.None;
            lock (_lockObject)
            {
                // Same lookup as the generic overload; Unit.Default signals that the action ran.
                repository = Unwrap()
                    .Bind(o => o is Repository r ? (Option<Repository>)r : Option<Repository>.None);
            }

            return repository.Match(
                r =>
                {
                    using (new WithRepository(r))
                    {
                        action();
                        return Unit.Default;
                    }
                },
                () => Option<Unit>.None);
        }

        /// <inheritdoc />
        public Option<object> Unwrap()
        {
            lock (_lockObject)
            {
                // Disabled means offboard use is off in preferences; nothing is created or logged.
                if (!_state.IsEnabled)
                {
                    return Option<object>.None;
                }

                var isLoggedIn = _loginStatusProvider.IsLoggedIn;
                var repositoryIsNull = _state.Repository.IsNone;
                // A refresh is needed only when the token is invalid and no settings request is
                // already outstanding.
                var refreshNeeded = _state.SettingsRefreshRequest.IsNone && !_state.IsTokenValid;
                var canSendUpdate = _timeoutCalculator.CanRequestTokenUpdate();

                // Example: logged in, repository present, token invalid, no pending request and
                // cooldown elapsed leads to a recreate; the same case inside the cooldown only
                // logs. A missing repository is attempted whenever a user is logged in, regardless
                // of the token cooldown.
                if (isLoggedIn && (
                    repositoryIsNull ||
                    (refreshNeeded && canSendUpdate)))
                {
                    Logger.Log("Unwrap() decided we should recreate the repository.");
                    RecreateRepository();
                }
                else if (refreshNeeded && !canSendUpdate)
                {
                    Logger.Log("The repository needs a new auth token, but must wait to request one.");
                }
                else if (!isLoggedIn && repositoryIsNull)
                {
                    Logger.Log("Unwrap() won't recreate because no user is logged in.");
                }

                // Checked against the state after any recreation, so a repository held while its
                // token is invalid or a refresh is pending is withheld as None.
                if (_state.IsTokenValid && _state.SettingsRefreshRequest.IsNone)
                {
                    return _state.Repository;
                }

                Logger.Log($"Unwrapping None because: tokenValid: {_state.IsTokenValid}, request:{_state.SettingsRefreshRequest}");
                return Option<object>.None;
            }
        }

        /// <summary>
        /// Handed to the factory as the repository's invalid-token callback; token is the one the
        /// repository reported.
        /// </summary>
        public void InvalidateTokenCallback(string token)
        {
            lock (_lockObject)
            {
                // Compares against the token recorded in state; if no token is recorded, any token
                // counts as current.
                var isCurrentlyValidToken = _state
                    .Token
                    .Select(t => t == token)
                    .IfNone(true);

                var isFetchInProgress = _state
                    .SettingsRefreshRequest
                    .IsSome;

                Logger.Log("Auth token invalidated.");

                // An outstanding request takes priority, so repeated invalidations while a fetch
                // is in flight send nothing new.
                if (isFetchInProgress)
                {
                    Logger.Log($"Already waiting on settings refresh.");
                    return;
                }

                // A mismatch means the invalidated token is not the one in state, so state is left
                // as is.
                if (!isCurrentlyValidToken)
                {
                    Logger.Log("Token expiration unexpected, ignoring.");
                    return;
                }

                if (!_loginStatusProvider.IsLoggedIn)
                {
                    Logger.Log("Not requesting new settings, no user is logged in.");
                    _state = _state.InvalidateTokenWithNoRequestChange();
                }
                else if (_timeoutCalculator.CanRequestTokenUpdate())
                {
                    Logger.Log("Sending request to update driver settings.");
                    var fetchSettings = new Zennetia.Navigation.Event.FetchDriverSettings.FetchDriverSettings(DriverSettingFetchType.Default);
                    // The request carries a 10-second timeout. Its handle is stored in state so
                    // HandleRequestTimeout and WhenFetchDriverSettings can match replies to it.
                    var requestInfo = _eventBus.Request(fetchSettings, TimeSpan.FromSeconds(10), this);
                    _state = _state.InvalidateToken(requestInfo);
                }
                else
                {
                    Logger.Log("The last settings refresh was too recent, waiting.");
                    _state = _state.InvalidateTokenWithNoRequestChange();
                }

                // Reached by all three branches above, so listeners can re-query Unwrap after any
                // invalidation that was not ignored.
                PostRepositoryChanged();
            }
        }

        private static readonly TimeSpan GeostreamRepositoryCreationTimeout = TimeSpan.FromSeconds(15);

        private Option<object> CreateNewRepository(string authToken, string url)
        {
            // Creation is skipped while a previous failure's retry time has not yet passed.
            if (CanAttemptCreation())
            {
                try
                {
                    Logger.Log("Attempting to create repository.");
                    var result = _factory.Create(this, InvalidateTokenCallback);
                    // A successful build makes the retry timer unnecessary.
                    _retryTimer.Stop();
                    return result;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, LogSeverity.Warning, "Failed to construct GeoStreamRepository.");
                    // Records the next allowed attempt time so CanAttemptCreation rejects calls
                    // until then; the exception is not rethrown.
                    var retryTime = _timeoutCalculator.GetNextCreationAttemptTimeUtc();
                    _state = _state.WithFailedCreation(retryTime);
                    return Option<object>.None;
                }
            }

            // Reached only when CanAttemptCreation refused. A missing LastCreationInfo here
            // contradicts that method, which returns true when there is no record.
            _state.LastCreationInfo.Match(
                info =>
                {
                    Logger.Log($"Creation attempt rejected, waiting until {info.TryAgainAfter.ToLocalTime()}.");
                },
                () => Logger.Log("ERROR: Creation attempt was rejected with no last creation state."));

            return Option<object>.None;
        }

        [Zennetia.Navigation.Event.Handle]
        public void HandleRequestTimeout(RequestTimeout e)
        {
            lock (_lockObject)
            {
                var last = _state.SettingsRefreshRequest;
                last.Match(
                    lastRequest =>
                    {
                        // Only the outstanding request is affected; timeouts of older or unrelated
                        // requests are ignored.
                        if (e.Request.RequestId == lastRequest.Request.RequestId)
                        {
                            Logger.Log("Settings refresh timed out.");
                            _state = _state.TokenRefreshTimedOut();
                        }
                    },
                    () => { });
            }
        }

        [Zennetia.Navigation.Event.Handle]
        public void WhenFetchDriverSettings(Zennetia.Navigation.Event.FetchDriverSettings.FetchDriverSettingsResponse e)
        {
            lock (_lockObject)
            {
                // Responses that arrive while logged out leave state untouched, including the
                // pending request.
                if (!_loginStatusProvider.IsLoggedIn)
                {
                    Logger.Log("Ignoring fetched settings because no user is logged in.");
                    return;
                }

                void ProcessValidTokenResponse(RequestInfo info)
                {
                    Logger.Log($"Received new driver settings.");
                    // Preferences are written before state. A response with neither Settings nor
                    // Error changes nothing.
                    if (e.Settings != null)
                    {
                        var enableOffboard = e.Settings.ShouldEnableOffboard;
                        var token = e.Settings.GeostreamAuthToken;
                        _preferences.GeoStreamAuthToken = token;
                        _preferences.ShouldEnableOffboard = enableOffboard;
                        _state = _state.SettingsRefreshWithToken(token, enableOffboard);
                        Logger.Log("Updated to use the new token.");
                    }
                    else if (e.Error != null)
                    {
                        Zennetia.Navigation.Logging.Extensions.LoggingExtensions.LogWarning(e.Error, "[GeoStreamRepositoryProxy] - Failed settings fetch.");
                        // A failed fetch is handled the same way as a timeout.
                        _state = _state.TokenRefreshTimedOut();
                    }
                }

                EventBus.AreWeInterested(
                    _state.SettingsRefreshRequest, e, ProcessValidTokenResponse);
            }
        }

        [Zennetia.Navigation.Event.Handle]
        public void WhenAPreferenceChanges(PreferenceChanged e)
        {
            lock (_lockObject)
            {
                // All three keys lead to the same rebuild; any other key is ignored.
                switch (e.Key)
                {
                    case "com.zennetia.navglobal.settings.GeostreamAuthToken":
                        Logger.Log("Token preference update detected.");
                        RecreateRepositoryIfApplicable();
                        break;
                    case "com.zennetia.navglobal.settings.GeoStreamTilesUrl":
                        Logger.Log("Tile URL preference update detected.");
                        RecreateRepositoryIfApplicable();
                        break;
                    case "com.zennetia.navglobal.settings.ShouldEnableOffboard":
                        // The value is only logged here; UpdateEnabledState re-reads the
                        // preference inside RecreateRepositoryIfApplicable.
                        var enabled = _preferences.ShouldEnableOffboard;
                        Logger.Log($"Enabled status changed to: {enabled}.");
                        RecreateRepositoryIfApplicable();
                        break;
                }
            }
        }

        [Zennetia.Navigation.Event.Handle]
        public void WhenLoginCompleted(AuthServices.LoginResult loginComplete)
        {
            // A completed login runs the same rebuild as a relevant preference change.
            RecreateRepositoryIfApplicable();
        }

        private void RecreateRepositoryIfApplicable()
        {
            // Order matters: the state takes the stored token and enabled flag before
            // RecreateRepository checks IsEnabled.
            _state = _state.UpdateToken(AuthToken);
            UpdateEnabledState(true);
            RecreateRepository();
        }

        private void RecreateRepository()
        {
            lock (_lockObject)
            {
                // Disabling also stops retries, so the timer stays idle until the feature is
                // turned back on.
                if (!_state.IsEnabled)
                {
                    Logger.Log("Ignoring attempt to create repository because feature is disabled.");
                    _retryTimer.Stop();
                    return;
                }

                var oldState = _state;
                var newRepository = Option<object>.None;

                // A pending settings refresh blocks rebuilding, whatever triggered the call.
                if (oldState.SettingsRefreshRequest.IsSome)
                {
                    Logger.Log("Ignoring request to recreate repository while waiting on token validation.");
                    return;
                }

                var token = AuthToken;
                var tileUrl = Url;

                Logger.Log("Recreating.");

                // BeginRecreation and WithThisRepository bracket the factory call. A None result
                // is stored too, so Unwrap sees no repository.
                _state = _state.BeginRecreation();
                newRepository = CreateNewRepository(token, tileUrl);
                _state = _state.WithThisRepository(newRepository);

                if (newRepository.IsNone)
                {
                    // Failure, or creation refused during cooldown, starts the 15-second timer
                    // again, and its tick calls back into this method.
                    ScheduleCreationRetry();
                }

                var newState = _state;
                // Listeners are notified only when the repository value or token validity actually
                // changed.
                var repositoryChanged = oldState.Repository != newRepository;
                var tokenStatusChange = oldState.IsTokenValid != newState.IsTokenValid;
                if (repositoryChanged || tokenStatusChange)
                {
                    PostRepositoryChanged();
                }
                else
                {
                    Logger.Log("Not posting change because no real change was detected.");
                }
            }
        }

        private void UpdateEnabledState(bool withChangeEvent = true)
        {
            lock (_lockObject)
            {
                var oldState = _state.IsEnabled;
                var newState = _preferences.ShouldEnableOffboard;

                // Acts only on a flip of the flag; an unchanged preference neither alters state
                // nor posts.
                if (oldState != newState)
                {
                    _state = newState ? _state.Enable() : _state.Disable();
                    if (withChangeEvent)
                    {
                        PostRepositoryChanged();
                    }
                }
            }
        }

        private void PostRepositoryChanged()
        {
            Logger.Log("Notifying that the repository has changed.");
            // The event carries this proxy, so handlers can call Unwrap or Execute on it.
            var repositoryChangeEvent = new GeoStreamRepositoryChangedEvent(this);
            _eventBus.Post(repositoryChangeEvent);
        }

        private bool CanAttemptCreation()
        {
            var lastAttempt = _state.LastCreationInfo;
            // If no failure is recorded, creation is allowed at once.
            return lastAttempt.Match(
                creationData => _timeoutCalculator.HasTimeExpired(creationData.TryAgainAfter),
                () => true);
        }

        private void ScheduleCreationRetry()
        {
            // The interval is fixed; at each tick the cooldown check in CanAttemptCreation decides
            // whether the attempt proceeds.
            var retryInterval = GeostreamRepositoryCreationTimeout;
            Logger.Log($"Starting retry timer with interval {retryInterval}.");
            _retryTimer.Start(retryInterval);
        }

        private void WhenRetryTimerTicks(object sender, EventArgs e)
        {
            lock (_lockObject)
            {
                var state = _state;
                // The timer keeps firing until a repository exists. Each empty tick retries
                // through RecreateRepository, which calls Start again if creation yields nothing.
                state.Repository.Match(
                    repository =>
                    {
                        Logger.Log("Stopping retry timer, as it seems the repository has been created.");
                        _retryTimer.Stop();
                    },
                    () =>
                    {
                        Logger.Log("Attempting to create the repository again.");
                        RecreateRepository();
                    });
            }
        }
    }
}
