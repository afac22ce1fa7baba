/*
 * Wraps a route stop so it can be passed to unmanaged routing code and receive results back from
 * it. The getter builds a native struct and hands the shared pointer list to
 * AccessPath.MakeUnmanaged for the approach and departure data, and the setter copies the native
 * results back onto the stop. Dispose or the finalizer frees every pointer in that list, so a
 * struct taken from the getter should not be used after disposal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;


namespace Zennetia.GeoBase.Routing
{
	internal class RouteStopFull : IDisposable
	{
		public RouteStop theStop;

		/// <summary>
		/// Passed to MakeUnmanaged so that the unmanaged blocks recorded here are freed together in
		/// Dispose.
		/// </summary>
		List<IntPtr> allocatedPointers = new List<IntPtr>();

		public double[] costs;
		public double[] distances;
		public double[] times;

		bool disposed = false;

		public RouteStopFull( RouteStop aStop )
		{
			theStop = aStop;
		}

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}
		~RouteStopFull()
		{
			Dispose( false );
		}
		protected virtual void Dispose( bool disposing )
		{
			if ( disposed )
				return;

			if ( allocatedPointers != null )
			{
				for ( int i = 0; i < allocatedPointers.Count; ++i )
				{
					Marshal.FreeHGlobal( allocatedPointers[ i ] );
				}
				// Nulling the list and setting the disposed flag stop a second Dispose or the
				// finalizer from freeing the same pointers twice.
				allocatedPointers = null;
			}

			disposed = true;
		}

		#endregion

		internal RouteStopFullUnmanaged UnmanagedStop
		{
			get
			{
				RouteStopFullUnmanaged stop = new RouteStopFullUnmanaged();
				stop.IsWaypoint = theStop is Waypoint ? 1 : 0;
				stop.Location = theStop.Location;
				stop.Heading = theStop.Heading;
				stop.TimeSincePreviousStop = theStop.TimeSincePreviousStop;
				stop.Speed = theStop.Speed;
				stop.DirectToNext = 0;
				stop.NumCosts = 0;
				if ( theStop.Approaches != null )
				{
					stop.NumApproaches = ( uint )theStop.Approaches.Count;
					stop.Approaches = AccessPath.MakeUnmanaged( theStop, theStop.Approaches, allocatedPointers );
				}
				if ( theStop.Departures != null )
				{
					stop.NumDepartures = ( uint )theStop.Departures.Count;
					stop.Departures = AccessPath.MakeUnmanaged( theStop, theStop.Departures, allocatedPointers );
				}

				return stop;
			}
			set
			{
				if ( value.Costs != IntPtr.Zero )
				{
					costs = new double[ value.NumCosts ];
					Marshal.Copy( value.Costs, costs, 0, value.NumCosts );
				}
				if ( value.Distances != IntPtr.Zero )
				{
					// Distances and times both take NumCosts as their length, and Times is copied
					// whenever Distances is non-zero.
					distances = new double[ value.NumCosts ];
					times = new double[ value.NumCosts ];
					Marshal.Copy( value.Distances, distances, 0, value.NumCosts );
					Marshal.Copy( value.Times, times, 0, value.NumCosts );
				}
				theStop.DirectToNext = value.DirectToNext != 0;
				theStop.Location = value.Location;
				theStop.Heading = value.Heading;
				theStop.TimeSincePreviousStop = value.TimeSincePreviousStop;
				theStop.Speed = value.Speed;
			}
		}
	}
}
