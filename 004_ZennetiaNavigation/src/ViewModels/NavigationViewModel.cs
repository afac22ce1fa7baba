using System;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Views;
using static Zennetia.Navigation.Guidance.NavigatorStateAutomata;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// Base of the map and guidance view models: the navigation state and the route message the
    /// message panel shows for it (calculating, the reason a route failed, off route, arrived).
    /// </summary>
    public class NavigationViewModel : BaseViewModel
    {
        StateChangedEventArgs _state;
        string _routeMessage = string.Empty;
        double _routeMessageSize = 16;
        MessagePanel.IconType _routeMessageIconType;

        public StateChangedEventArgs State
        {
            get => _state;
            set
            {
                // The message is rebuilt on every assignment, even one that leaves the state as it
                // was; assigning null clears it.
                SetProperty(ref _state, value);
                ShowRouteMessage(value);
            }
        }

        public string RouteMessage
        {
            get => _routeMessage;
            set => SetProperty(ref _routeMessage, value);
        }

        public double RouteMessageSize
        {
            get => _routeMessageSize;
            set => SetProperty(ref _routeMessageSize, value);
        }

        public MessagePanel.IconType RouteMessageIconType
        {
            get => _routeMessageIconType;
            set => SetProperty(ref _routeMessageIconType, value);
        }

        void ShowRouteMessage(StateChangedEventArgs state)
        {
            // A null state falls to the default case, so it gives an empty message and no icon.
            switch (state?.State)
            {
                case NavigatorStateAutomata.State.Calculating:
                    RouteMessage = Platform.Translate("phrase/calculating_route");
                    RouteMessageIconType = MessagePanel.IconType.Busy;
                    break;
                case NavigatorStateAutomata.State.Failed:
                    // The error text follows after one space only when it is non-empty. A null
                    // Error, or one with an empty message, leaves just the translated phrase.
                    RouteMessage = Platform.Translate("phrase/route_failed") +
                                   (string.IsNullOrEmpty(state.Error?.Message) ? string.Empty : " " + state.Error.Message);
                    RouteMessageIconType = MessagePanel.IconType.Exclamation;
                    break;
                case NavigatorStateAutomata.State.OffCourse:
                    RouteMessage = Platform.Translate("phrase/off_route");
                    RouteMessageIconType = MessagePanel.IconType.Exclamation;
                    break;
                case NavigatorStateAutomata.State.Arrived:
                    RouteMessage = Platform.Translate("phrase/arrived");
                    RouteMessageIconType = MessagePanel.IconType.Flag;
                    break;
                default:
                    RouteMessage = string.Empty;
                    RouteMessageIconType = MessagePanel.IconType.None;
                    break;
            }
        }

        /// <summary>No route: no state, no message.</summary>
        protected virtual void Reset()
        {
            // Going through the State setter rather than the field also clears the message and the
            // icon.
            State = null;
        }
    }
}
