/*
 * Holds route feedback in a pending list. Start, Stop and IsStarted control and report whether it
 * is running.
 */
namespace Zennetia.Navigation.RouteReporting.NavMon
{
    public interface IRouteFeedback
    {
        void AddToPendingList(RouteFeedbackData routeFeedbackData);

        void Start();

        void Stop();

        bool IsStarted();
    }
}
