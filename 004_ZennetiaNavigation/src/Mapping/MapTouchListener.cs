/*
 * Sorts a stream of Android touch events into idle, pan and pinch states and reports each change
 * through assignable callbacks. OnTouch is fed every MotionEvent. Down records the start point and
 * pointer id, Move picks the new state from the pointer count and the distance moved, and Up or
 * Cancel ends the active gesture and resets to None. On each change the old state's end callback
 * fires before the new state's start callback, and OnTouch returns false in every case.
 */
using System;
using Android.Views;

namespace Zennetia.Navigation.Mapping
{
    public class MapTouchListener
    {
        public enum EnumTouchState
        {
            None,
            Pan,
            Pinch
        }

        /// <summary>
        /// A single pointer must move more than this distance from the start point before a pan
        /// begins; moving from (0,0) to (6,8) is exactly 10, so it does not yet count.
        /// </summary>
        private const double PanMoveThreshold = 10;

        public EnumTouchState TouchState { get; set; }
        public bool StateSaved {get; private set;}

        private double _xStartPanGesture;
        private double _yStartPanGesture;

        /// <summary>
        /// Set to -1 on Up or Cancel, so Move cannot start a pan from a stale pointer until a new
        /// Down records a fresh id.
        /// </summary>
        private int _pointerIdPanGesture;

        /// <summary>
        /// True between OnPinchStarted and OnPinchEnded; PointerUp and Pointer2Up change
        /// _isZoomedIn only while it is set.
        /// </summary>
        private bool _isPinchStarted;

        private string _styleUrl = String.Empty;

        private bool _isZoomedIn;

        public bool IsZoomedIn() => _isZoomedIn;

        public bool OnTouch(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    SetStartPoint(e);
                    break;
                case MotionEventActions.Move:
                    var state = TouchState;
                    var newState = TouchState;
                    if (e.PointerCount == 1)
                    {
                        if (state != EnumTouchState.Pan)
                        {
                            if (state == EnumTouchState.Pinch)
                            {
                                // Dropping from two pointers to one re-records the start point and
                                // returns to None rather than Pan, so the remaining pointer must
                                // pass the threshold again before a pan starts.
                                SetStartPoint(e);
                                newState = EnumTouchState.None;
                            }
                            else
                            {
                                // A negative index means the recorded pointer is not in this
                                // event, and no pan is started.
                                var pointerIndex = e.FindPointerIndex(_pointerIdPanGesture);
                                if (pointerIndex >= 0)
                                {
                                    var xCurrent = e.GetX(pointerIndex);
                                    var yCurrent = e.GetY(pointerIndex);

                                    if (Math.Sqrt(Math.Pow(@xCurrent - _xStartPanGesture, 2) +
                                        Math.Pow(yCurrent - _yStartPanGesture, 2)) > PanMoveThreshold)
                                    {
                                        newState = EnumTouchState.Pan;
                                    }
                                }
                            }
                        }
                    }
                    else if (e.PointerCount > 1)
                    {
                        // A second pointer switches straight to pinch, with no distance threshold.
                        if (state != EnumTouchState.Pinch)
                            newState = EnumTouchState.Pinch;
                    }

                    // The old gesture's end callback runs before the new one's start, so listeners
                    // never see two gestures active at once.
                    if (newState != state)
                    {
                        //stop "prev" action
                        if (state is EnumTouchState.Pinch)
                        {
                            _isPinchStarted = false;
                            OnPinchEnded();
                        }
                        else if (state is EnumTouchState.Pan)
                        {
                            OnPanEnded();
                        }

                        //start the "new" one
                        if (newState == EnumTouchState.Pan)
                        {
                            OnPanStarted();
                        }
                        else if (newState == EnumTouchState.Pinch)
                        {
                            _isPinchStarted = true;
                            OnPinchStarted();
                        }

                        TouchState = newState;
                    }

                    break;

                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    _pointerIdPanGesture = -1;
                    if (TouchState == EnumTouchState.Pan)
                    {
                        OnPanEnded();

                    }

                    if (TouchState == EnumTouchState.Pinch)
                    {
                        _isPinchStarted = false;
                        OnPinchEnded();
                    }

                    // Every Up or Cancel leaves the listener in None, whatever state it was in.
                    TouchState = EnumTouchState.None;
                    break;

                case MotionEventActions.PointerUp:
                    if (_isPinchStarted)
                    {
                        _isZoomedIn = true;
                    }
                    break;

                case MotionEventActions.Pointer2Up:
                    if (_isPinchStarted)
                    {
                        _isZoomedIn = false;
                    }
                    break;
            }

            return false;
        }

        private void SetStartPoint(MotionEvent e)
        {
            // ActionIndex selects the pointer that caused this event, so the start point and its
            // id refer to the same pointer.
            _xStartPanGesture = e.GetX(e.ActionIndex);
            _yStartPanGesture = e.GetY(e.ActionIndex);
            _pointerIdPanGesture = e.GetPointerId(e.ActionIndex);
        }

        /// <summary>
        /// Each callback defaults to an empty lambda, so OnTouch can invoke it without checking for
        /// null until a caller assigns its own.
        /// </summary>
        public Action OnPanStarted = () => { };
        public Action OnPinchStarted = () => { };
        public Action OnPanEnded = () => { };
        public Action OnPinchEnded = () => { };
        public Action OnPinchMoved = () => { };
    }
}
