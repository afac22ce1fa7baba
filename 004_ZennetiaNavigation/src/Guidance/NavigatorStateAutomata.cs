using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// The navigation state, moved on by the navigator's events (NavEventType) through a finite
    /// state machine. An event with no transition from the current state leaves it.
    /// </summary>
    public class NavigatorStateAutomata
    {
        public enum State
        {
            Stopped,
            Calculating,
            OnCourse,
            OffCourse,
            Failed,
            Arrived,
        }

        readonly FiniteStateMachine<State, NavEventType> _fsm = new FiniteStateMachine<State, NavEventType>();

        public NavigatorStateAutomata()
        {
            // A new calculation can start from every state except Calculating itself.
            foreach (var from in new[] { State.Stopped, State.OnCourse, State.OffCourse, State.Failed, State.Arrived })
            {
                _fsm.In(from).On(NavEventType.RouteCalculating).Goto(State.Calculating);
            }
            // Failed and Arrived are reached only while a route is calculating or being driven.
            // Only RouteCalculating leaves them.
            foreach (var from in new[] { State.Calculating, State.OnCourse, State.OffCourse })
            {
                _fsm.In(from).On(NavEventType.RouteFailed).Goto(State.Failed);
                _fsm.In(from).On(NavEventType.LimitedRetriesRouteFailure).Goto(State.Failed);
                _fsm.In(from).On(NavEventType.Arrived).Goto(State.Arrived);
            }
            _fsm.In(State.Calculating).On(NavEventType.RouteChanged).Goto(State.OnCourse);
            _fsm.In(State.Calculating).On(NavEventType.OnCourse).Goto(State.OnCourse);
            _fsm.In(State.OnCourse).On(NavEventType.OffCourse).Goto(State.OffCourse);
            // Leaving the route in a yard counts as off course too.
            _fsm.In(State.OnCourse).On(NavEventType.OffCourseInYard).Goto(State.OffCourse);
            _fsm.In(State.OffCourse).On(NavEventType.OnCourse).Goto(State.OnCourse);
        }

        public State Current { get; private set; } = State.Stopped;

        /// <summary>Moves on by the event; true when the state changed.</summary>
        public bool Input(NavEventType eventType)
        {
            // An unknown transition, or one to the same state, changes nothing and returns false,
            // so callers raise StateChanged only on a real change.
            if (!_fsm.GetNextState(Current, eventType, out var next) || next == Current) return false;
            Current = next;
            return true;
        }

        /// <summary>Navigation ended.</summary>
        public bool Stop()
        {
            if (Current == State.Stopped) return false;
            Current = State.Stopped;
            return true;
        }
    }
}
