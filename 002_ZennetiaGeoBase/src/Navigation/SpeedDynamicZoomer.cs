using System;
using System.Collections.Generic;
using System.Timers;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.Navigation
{
	/// <summary>
	/// An algorithm that can be used to enhance or reduce the zoom level of a map
	/// as the current speed changes.
	/// </summary>
	class SpeedDynamicZoomer : DynamicZoomer
	{
		/// <summary>
		/// Active above _zoomOutKph; it is left again only once speed falls below _zoomOutKph minus
		/// HysteresisLimitKph.
		/// </summary>
		protected  class SpeedState : SteadyState
		{
			internal double _zoomOutKph;
		}

		List<SpeedState> _speedLevels = new List<SpeedState>();

		internal double HysteresisLimitKph = 10;

		void AddSpeedLevel(SpeedState newLevel)
		{
			_speedLevels.Add(newLevel);

			// sort the levels
			_speedLevels.Sort((first, second) => { return second._zoomOutKph.CompareTo(first._zoomOutKph); });

			// Check that the speeds are in the correct order.  ie proper hysteresis.  For each speedstate other
			// than the last to exit at a certain speed, the next slowest state will have set values to come in
			// at a slower speed
			for (int i = 0; i < _speedLevels.Count - 1; i++)
			{
				// Each level's zoom-in speed must not drop below the next slower level's zoom-out
				// speed; e.g. with a 10 kph limit, levels at 80 and 75 throw.
				if (GetZoomInSpeed(_speedLevels[i]) < _speedLevels[i + 1]._zoomOutKph)
				{
					throw new ConfigurationException("Zoom out speed must be greater than NavigationManger.HysteresisLimit above the next lowest zoomout level.");
				}
			}
		}

		internal void SetZoomAtSpeed(int percentage, double zoomOutSpeedKph, TimeSpan transition)
		{
			// The percentage becomes a multiplier, e.g. 150 -> 1.5.
			SpeedState newSpeedState = new SpeedState() { _zoomModifier = percentage / 100.0, _transition = transition, _zoomOutKph = zoomOutSpeedKph };
			AddSpeedLevel(newSpeedState);
		}

		internal void ClearZoomLevels()
		{
			_speedLevels.Clear();
		}

		/// <summary>
		/// For a given SpeedState, where will it be zoomed into again
		/// </summary>
		double GetZoomInSpeed(SpeedState speedState)
		{
			return speedState._zoomOutKph - HysteresisLimitKph;
		}

		internal void UpdateSpeedZoomer(double curSpeedKph)
		{
			// No zooming if we are stationary
			SteadyState newState = StateNoZoom;

			// At 5 kph or less the no-zoom state is always chosen, whatever the levels are.
			if (curSpeedKph > 5)			// Should be smaller than min zoom out res
			{
				// Find if we are in a state that is more zoomed out than our current speed
				SteadyState findState = _speedLevels.Find(zoom => { return curSpeedKph > zoom._zoomOutKph; });

				if (findState == null)
					findState = StateNoZoom;

				// Check for hysteresis then use the appropriate state...
				if (CurrentTargetState is SpeedState)
				{
					// Keeps the current level while speed is strictly between its zoom-in and
					// zoom-out speeds, so small fluctuations near a threshold do not flip levels.
					if (findState != CurrentTargetState && GetZoomInSpeed((SpeedState)CurrentTargetState) < curSpeedKph && ((SpeedState)CurrentTargetState)._zoomOutKph > curSpeedKph)
					{
						// The current state is the one we want to be in so keep it.
						newState = CurrentTargetState;
					}
					else
					{
						// the current level shouldn't be used, use the newly calculated level 
						// rather than simply keeping the current one.
						newState = findState;
					}
				}
				else
				{
					newState = findState;
				}
			}

			UpdateCurrentState(newState);
		}
	}
}
