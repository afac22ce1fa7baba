/*
 * Holds a settable speed level and current view, and exposes hooks for route generation, view
 * entry, survey display and reset.
 */
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.Mapping;

namespace Zennetia.Navigation.Feedback
{
    public interface ISolicitedSurveyManager
    {
        SpeedAlert.SpeedLevel SpeedLevel { get; set; }

        /// <summary>
        /// Nullable, so null is a valid value meaning no view has been set.
        /// </summary>
        ViewType? CurrentView { get; set; }

        void ShowSurvey();
        void OnRouteGenerated();
        void OnEnterView(ViewType viewType);
        void Reset();
    }
}
