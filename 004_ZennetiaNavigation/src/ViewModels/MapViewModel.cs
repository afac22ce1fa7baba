/*
 * Restores a navigation destination saved before the app shut down. The constructor reads a saved
 * site id from preferences and looks it up through the persistence factory. If found, it stamps
 * the saved job id on the site and publishes it as the bindable Destination.
 */
using System;
using LanguageExt;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Settings;

namespace Zennetia.Navigation.ViewModels
{
    public class MapViewModel : NavigationViewModel
    {
        /// <summary>
        /// Invoked on each resume check to get a persistence instance.
        /// </summary>
        private readonly Func<INavSitePersistence> _funcNavSitePersistence;
        private readonly IPreferenceService _preferenceService;

        public MapViewModel(Func<INavSitePersistence> funcNavSitePersistence, IPreferenceService preferenceService)
        {
            _funcNavSitePersistence = funcNavSitePersistence;
            _preferenceService = preferenceService;

            // Runs during construction, so WasNavigating and Destination already reflect the saved
            // state when the constructor returns.
            CheckIfDestinationCanBeResumed();
        }

        /// <summary>
        /// Look to see if we were still navigating before the app got shut down.
        /// If so the last destination is set again.
        /// </summary>
        public void CheckIfDestinationCanBeResumed()
        {
            var destinationId = _preferenceService.ResumeDestinationId;
            // Reset first, so a repeat call that finds nothing reports false while Destination
            // keeps its old value.
            WasNavigating = false;
            // An id of -1 means nothing was saved, so no lookup happens.
            if (destinationId != -1)
            {
                try
                {
                    if (_funcNavSitePersistence().TryFindNavSite(destinationId, out var destinationSite))
                    {
                        destinationSite.JobId = _preferenceService.ResumeDestinationJobId;
                        WasNavigating = true;
                        Destination = destinationSite;
                    }
                }
                catch (Exception e)
                {
                    // Lookup failures are logged as warnings and swallowed, so construction still
                    // succeeds.
                    e.LogException(LogSeverity.Warning, $"Attempting to find a saved destination when resuming.");
                }
            }
        }

        public bool WasNavigating { get; set; }

        private Option<NavSite> _destination;
        public const string DestinationPropertyName = nameof(Destination);

        /// <summary>
        /// Destination To Go To.
        /// </summary>
        public Option<NavSite> Destination
        {
            get => _destination;
            set => SetProperty(ref _destination, value, DestinationPropertyName);
        }
    }
}
