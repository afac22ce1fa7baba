/*
 * Tracks the day or night display mode and raises OnModeChanged whenever the mode actually
 * changes. In Auto mode a timer re-evaluates every five seconds from the current location and a
 * daytime calculator. SetMode switches between fixed modes and automatic detection. _lastMode only
 * ever holds Day or Night, because Auto is resolved through GetMode before it is stored.
 * CurrentMode stays None until the first real change. If the first computed mode is Day, the
 * stored value does not change, so CurrentMode remains None.
 */
using System;
using LanguageExt;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NightDetection;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;
using Timer = Zennetia.Navigation.Util.IWorkerThreadTimer;

namespace Zennetia.Navigation.Helpers
{
    public class NightModeDetector : INightModeDetector
    {
        /// <summary>
        /// Starts with an empty handler so OnModeChanged can be raised with no subscribers.
        /// </summary>
        public event Action<NightMode> OnModeChanged = delegate { };

        NightMode _lastMode = NightMode.Day;
        bool _hasModeBeenCalculated = false;

        static readonly TimeSpan __TimerInterval = TimeSpan.FromSeconds(5);
        readonly Timer _timer;
        private readonly ILocationSource _locationSource;
        private readonly IDaytimeCalculator _daytimeCalculator;

        public NightMode DefaultMode => NightMode.Day;
        public Option<NightMode> CurrentMode => _hasModeBeenCalculated ? (Option<NightMode>)_lastMode : Prelude.None;

        public NightModeDetector(ILocationSource locationSource, IDaytimeCalculator daytimeCalculator, Timer timer)
        {
            _locationSource = locationSource;
            _daytimeCalculator = daytimeCalculator;
            _timer = timer;
            // Subscribed once here; ticks arrive only after StartAutoDetector starts the timer.
            _timer.Elapsed += WhenTimerIntervalElapses;
        }

        public NightMode GetMode()
        {
            NightMode currentMode = _lastMode;
            var currentLocation = _locationSource.Location;

            // Without a valid location the previous mode is kept, so a lost location never flips
            // the display.
            if (currentLocation.IsValid)
            {
                currentMode = _daytimeCalculator.IsDaytime(currentLocation, DateTime.Now) ? NightMode.Day : NightMode.Night;
            }
            return currentMode;
        }

        public void SetMode(NightMode mode)
        {
            // Auto never equals _lastMode, so SetMode(Auto) always reaches this branch. Repeating
            // the current fixed mode only stops the timer and raises no event.
            if (mode != _lastMode)
            {
                NightMode newMode = mode;
                if (mode == NightMode.Auto)
                {
                    // Resolves Auto to Day or Night immediately so the display does not wait up to
                    // five seconds for the first tick.
                    newMode = GetMode();
                    StartAutoDetector();
                }
                else
                {
                    StopAutoDetector();
                }
                UpdateMode(newMode);
            }
            else
            {
                StopAutoDetector();
            }
        }

        void UpdateMode(NightMode mode)
        {
            // Equal modes are ignored, so subscribers are notified only on a real transition and
            // no event repeats.
            if (_lastMode != mode)
            {
                Logger.Log($"Setting mode to {mode}.");
                
                _lastMode = mode;
                _hasModeBeenCalculated = true;
                OnModeChanged(mode);
            }
        }

        public void StartAutoDetector()
        {
            _timer.Start(__TimerInterval);
        }

        public void StopAutoDetector()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        void WhenTimerIntervalElapses(object sender, EventArgs e)
        {
            NightMode mode = GetMode();
            // Guard only: GetMode returns Day, Night or the stored mode, which is never Auto.
            if (mode == NightMode.Auto)
            {
                Logger.Log("WARNING: GetMode() shouldn't return 'Auto'.");
                return;
            }
            UpdateMode(mode);
        }
    }
}
