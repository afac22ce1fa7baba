using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.Navigation
{
	/// <summary>
	/// An algorithm that can be used to enhance or reduce the zoom level of a map
	/// as the current speed changes.
	/// </summary>
	abstract class DynamicZoomer
	{
		protected abstract class ZoomState
		{
			// Modifier used to zoom in at speed.
			internal abstract double ZoomModifier { get; }
		}

		protected class SteadyState : ZoomState
		{
			internal double _zoomModifier;
			internal TimeSpan _transition;

			internal override double ZoomModifier { get { return _zoomModifier; } }
		}

		protected class TransitionState : ZoomState
		{
			double _initialZoomModifier;

			IStopwatch _timer;

			internal readonly SteadyState TargetState;

			internal TransitionState(double initialZoomModifier, SteadyState targetState)
			{
				TargetState = targetState;
				_initialZoomModifier = initialZoomModifier;
				_timer = StopwatchFactory.CreateStopwatch();
				_timer.Start();
			}

			/// <summary>
			/// If the desired zoom level has been reached since the targetState was
			/// set to be the ZoomSteadyState
			/// </summary>
			internal bool TransitionComplete
			{
				get
				{
					_timer.Stop();
					TimeSpan curElapsedTime = _timer.Elapsed;
					_timer.Start();
					// Stopwatch is stopped and restarted around the read so Elapsed is taken from
					// a stopped timer.
					return curElapsedTime > TargetState._transition;
				}
			}

			/// <summary>
			/// Modifier doesn't include auto-zoom, which is added on later
			/// </summary>
			internal override double ZoomModifier
			{
				get
				{
					double zoomModifierPercent;
					// A zero transition jumps straight to the target, which also avoids dividing
					// by zero.
					if (TargetState._transition.TotalMilliseconds == 0)
					{
						zoomModifierPercent = 1.0;
					}
					else
					{
						_timer.Stop();
						// Linear blend from the starting modifier to the target; e.g. 1.0 to 1.5
						// over 2 s gives 1.25 after 1 s, clamped once time runs past.
						zoomModifierPercent = MathUtil.Clamp(_timer.ElapsedMilliseconds / TargetState._transition.TotalMilliseconds, 0, 1);
						_timer.Start();
					}

					double zoomModDiff = TargetState.ZoomModifier - _initialZoomModifier;
					double newZoomModifier = _initialZoomModifier + zoomModDiff * zoomModifierPercent;

					return newZoomModifier;
				}
			}
		}

		protected ZoomState _currState;

		/// <summary>
		/// Always a SteadyState: either the current one or the target of the running transition.
		/// </summary>
		protected SteadyState CurrentTargetState
		{
			get
			{
				if (_currState is TransitionState)
				{
					return ((TransitionState)_currState).TargetState;
				}
				else
				{
					return ((SteadyState)_currState);
				}
			}
		}

		double CurrentZoomModifier
		{
			get { return _currState.ZoomModifier; }
		}

		/// <summary>
		/// Multiplier 1 with no transition; it is the starting state and the fallback when no level
		/// matches.
		/// </summary>
		protected readonly DynamicZoomer.SteadyState StateNoZoom = new SteadyState() { _zoomModifier = 1, _transition = TimeSpan.Zero };

		internal DynamicZoomer()
		{
			_currState = StateNoZoom;
		}

		/// <summary>
		/// Starting a transition from the live modifier means a target change mid-transition
		/// continues from where the zoom currently is, without a jump.
		/// </summary>
		protected void UpdateCurrentState(SteadyState newState)
		{
			TransitionState transitionState = _currState as TransitionState;

			// Check whether we are going to a new state
			if (newState != CurrentTargetState)
			{
				// Create a new transition state because either the speed has changed a lot and
				// we need to zoom out more, or because the speed has stopped changeing, and it is
				// time for us to transition from the current zoom level to the rest level
				TransitionState newTransition = new TransitionState(_currState.ZoomModifier, newState);
				// Re-setting the same target does not restart the timer, since only a different
				// target creates a transition.
				_currState = newTransition;
			}
			else if (transitionState != null && transitionState.TransitionComplete)
			{
				// we are already seting for the state we want, and the transition has
				// already finished so just use the new state to save computation time.
				_currState = transitionState.TargetState;
			}
		}

		/// <summary>
		/// The current zoom level as a percentage of zoomed in to zoomed out.
		/// a user value of 20% would return 0.2
		/// </summary>
		internal double ZoomModifier 
		{ 
			get { return _currState.ZoomModifier; }
		}
	}

	class DistanceDynamicZoomer : DynamicZoomer
	{
		protected class DistanceState : SteadyState
		{
			internal double _distanceToEventMeters;
		}

		List<DistanceState> _distanceLevels = new List<DistanceState>();

		void AddDistanceLevel(DistanceState newLevel)
		{
			_distanceLevels.Add(newLevel);

			// Sort the distance levels in ascending order, so they can be properly searched with predicates
			_distanceLevels.Sort((DistanceState first, DistanceState second) => { return first._distanceToEventMeters.CompareTo(second._distanceToEventMeters); });
		}

		internal void SetZoomAtDistance(int zoomPercentage, double distanceToEventMeters, TimeSpan transition)
		{
			DistanceState newState = new DistanceState() { _zoomModifier = zoomPercentage / 100.0, _transition = transition, _distanceToEventMeters = distanceToEventMeters };
			AddDistanceLevel(newState);
		}

		internal void ClearZoomLevels()
		{
			_distanceLevels.Clear();
		}

		internal void UpdateDistanceZoomer(double metersToNext)
		{
			// Beyond every threshold, or with no levels, the no-zoom state is used.
			SteadyState findState = _distanceLevels.Find(level => { return metersToNext < level._distanceToEventMeters; });
			SteadyState newState;
			if (findState != null)
			{
				newState = findState;
			}
			else
			{
				newState = StateNoZoom;
			}

			UpdateCurrentState(newState);

		}
	}
}
