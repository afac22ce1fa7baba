using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Internal;

// This file contains code for local routing control.
namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Used internally for super-legs
	/// </summary>
	class RouteSuperLeg
	{
		/// <summary>
		/// A super-leg starts as a single leg. NumberOfLegs grows as consecutive legs are merged
		/// into it.
		/// </summary>
		public RouteSuperLeg(int startLegIndex)
		{
			this.StartLegIndex = startLegIndex;
			this.NumberOfLegs = 1;
		}

		/// <summary>
		/// StartLegIndex is the index into the Legs list.
		/// </summary>
		public int StartLegIndex;

		/// <summary>
		/// The multiple consecutive legs that have the same first turn and same number of sub-destinations.
		/// </summary>
		public int NumberOfLegs;
	}

	/// <summary>
	/// Computes full cost and time matrices once, without traffic, in the constructor. The time and
	/// traffic arguments are ignored.
	/// </summary>
	class SimpleRouteCostProvider : IRouteCostProvider
	{
		private double[][] m_cost;
		private double[][] m_time;

		internal SimpleRouteCostProvider( LocalRoute route )
		{
			route.CalculateCostAndTimeMatrixWithoutTraffic( out m_cost, out m_time );
		}

		double IRouteCostProvider.GetCostTime( DateTime currentTime, int fromStop, int toStop, CostTime mode, TrafficMode trafficMode )
		{
			if ( mode == CostTime.Cost )
				return m_cost[fromStop][toStop];

			return m_time[fromStop][toStop];
		}

		void IRouteCostProvider.StopWorkerThreads()
		{
		}
	}

	/// <summary>
	/// Key for a cached matrix row. Time holds the trimmed 15-minute slot, or NO_TRAFFIC_TIME when
	/// traffic is not used.
	/// </summary>
	class RowTimeKey
	{
		internal RowTimeKey(Int32 row, DateTime time)
		{
			Row = row;
			Time = time;
		}

		internal RowTimeKey(Int32 row)
		{
			Row = row;
			Time = RouteCostProvider.NO_TRAFFIC_TIME;
		}

		internal TrafficMode TrafficMode
		{
			get
			{
				if ( Time == RouteCostProvider.NO_TRAFFIC_TIME )
					return TrafficMode.WithoutTraffic;
				
				return TrafficMode.WithTraffic;
			}
		}

		internal Int32 Row { get; set; }
		internal DateTime Time { get; set; }

		#region Dictionary implementation
		public override Int32 GetHashCode()
		{
			// Equal keys have equal Row and Time, so they always hash the same, as Hashtable
			// requires.
			return Row.GetHashCode() * 7 + Time.GetHashCode() * 13;
		}

		public override bool Equals(object obj)
		{
			// A direct cast, so comparing with a non-RowTimeKey object throws instead of returning
			// false.
			RowTimeKey other = (RowTimeKey)obj;
			return other.Time == Time && other.Row == Row;
		}
		#endregion

		public override string ToString()
		{
			return String.Format("Row: {0}, Time: {1}", Row, Time);
		}
	}

	class TimeCostRow
	{
		internal double[] costRow;
		internal double[] timeRow;
	}

	class RowEntry
	{
		internal TimeCostRow Row { get; set; }
		internal ManualResetEvent DoneSignal { get { return m_DoneSignal; } }

		ManualResetEvent m_DoneSignal = new ManualResetEvent(false); 
	}

	class RouteCostProvider : IRouteCostProvider
	{
		internal Hashtable m_Matrices;
		internal Queue<RowTimeKey> JobQueue{ get { return m_JobQueue; } }

		internal DateTime TrimTime( DateTime dateTime )
		{
			// Rounds down to a 15-minute boundary and keeps Kind. For example, 10:37:20 becomes
			// 10:30:00. MinValue maps to itself, so the no-traffic key survives trimming.
			var trimmed = new DateTime( dateTime.Ticks - dateTime.Ticks % timeSlot.Ticks, dateTime.Kind );
			return trimmed;
		}

		static readonly TimeSpan timeSlot = new TimeSpan( 00, 15, 00 );
		
		internal readonly static DateTime NO_TRAFFIC_TIME = DateTime.MinValue;
		
		Queue<RowTimeKey> m_JobQueue = new Queue<RowTimeKey>();
		object m_MatrixLock = new object();
		List<RouteCostWorker> m_Workers = new List<RouteCostWorker>();
		
		internal AutoResetEvent m_WorkSignal = new AutoResetEvent(false);

		internal RouteCostProvider(LocalRoute route, int numberWorkers)
		{
			m_Matrices = new Hashtable();
			for ( int i = 0; i < numberWorkers; i++ )
			{
				m_Workers.Add(new RouteCostWorker(route, this));
			}
		}

		double IRouteCostProvider.GetCostTime( DateTime currentTime, int fromStop, int toStop, CostTime mode, TrafficMode trafficMode )
		{
			// Every request without traffic shares one time key, so each row is computed at most
			// once for all times.
			if ( trafficMode == TrafficMode.WithoutTraffic )
				currentTime = NO_TRAFFIC_TIME;

			// The cost change slowly with time - rounding the time down to 15 minutes will give a result
			// which is accurate to about one percent, but the number of different matrices is
			// greatly reduced, so the efficiency is much greater.
			DateTime trimmedTime = TrimTime( currentTime );

			RowEntry rowEntry;

			var rowKey = new RowTimeKey( fromStop, trimmedTime );

			//Lock the matrix hash table, since we are checking if it contains a key and then 
			// calling the indexer which does not block if that key is removed.
			//It would probably be more efficient to use a TryGetValue and remove the lock since we
			// would avoid acquiring the lock twice. 
			if ( m_Matrices.ContainsKey( rowKey ) )
			{
				rowEntry = (RowEntry)m_Matrices[rowKey];
			}
			else
			{
				lock ( m_MatrixLock )
				{
					//Already contains the key
					if ( m_Matrices.ContainsKey( rowKey ) )
					{
						rowEntry = (RowEntry)m_Matrices[rowKey];
					}
					else
					{
						//Row isn't locally available.
						rowEntry = new RowEntry();

						//put the place holder in our dictionary, so that other users of this class instance will see when we've placed the job request on the queue.
						//A more efficient way of doing this may be to check if we have this key later on after aquiring the lock again in AddJob.
						m_Matrices.Add(rowKey, rowEntry);
						// Enqueued while still holding m_MatrixLock, so the placeholder is visible
						// before any worker can finish the job.
						AddJob( rowKey );
					}
				}
			}

			//Either we have to wait on the row to be calulated and put into the place holder on the Dictionary, or we can get straight onwards.
			if (rowEntry.Row == null)
				rowEntry.DoneSignal.WaitOne();

			TimeCostRow row = rowEntry.Row;

			if ( mode == CostTime.Cost )
				return row.costRow[toStop];

			return row.timeRow[toStop];
		}

		internal void AddResultMatrix( RowTimeKey key, TimeCostRow matrix )
		{
			lock ( m_MatrixLock )
			{
				// Re-index on the key, rather than assigning a local RowEntry,
				// so that if the object was replaced (possibly during a clear) so we operate on a real member.
				(m_Matrices[key] as RowEntry).Row = matrix;
				(m_Matrices[key] as RowEntry).DoneSignal.Set();
			}
		}

		internal void AddJob( RowTimeKey key )
		{
			lock (m_JobQueue)
			{
                var index = key;
				m_JobQueue.Enqueue(index);
				// An AutoResetEvent wakes one waiting worker for each Set. Workers also poll the
				// queue before waiting, so queued jobs are not lost.
				m_WorkSignal.Set();
			}
		}

		void IRouteCostProvider.StopWorkerThreads()
		{
			foreach ( RouteCostWorker worker in m_Workers )
			{
				// Setting the signal once per worker lets each waiting worker wake up. Each one
				// passes the signal on before it exits.
				worker.Terminated = true;
				m_WorkSignal.Set();
			}
		}
	}

	class RouteCostWorker
	{
		internal bool Terminated{ get; set; }
		LocalRoute m_Route;
		Thread     m_Thread;
		RouteCostProvider m_CostProvider;	// Back ref to cost provider for workitems/results

		private void CopyRouteObject( LocalRoute src, out LocalRoute dest )
		{
			// Assigns the reference without copying, so all workers share the same LocalRoute.
			dest = src;
		}

		public RouteCostWorker( LocalRoute originalRoute, RouteCostProvider costProvider )
		{
			m_CostProvider = costProvider;
			CopyRouteObject( originalRoute, out m_Route );
			// The thread is bound to the creating thread's repository, because row calculation may
			// need repository access.
			m_Thread = GBThread.CreateThread(Run, Repository.CurrentRepositoryOrNull, "RouteCostWorker", ThreadPriority.Normal);
			m_Thread.Start();
		}
		
		private void Run()
		{
			while ( true )
			{
				// Check for termination flag or work item, signal completion
				if ( Terminated )
				{
					// Re-signals so that another waiting worker also wakes and sees Terminated.
					m_CostProvider.m_WorkSignal.Set();
					return;
				}

				// Check for work
				RowTimeKey workItem = null;

				// The queue is checked before waiting because an AutoResetEvent Set that arrived
				// with no waiter may already have been consumed.
				bool hasWork; // Check for work before waiting, so first work item doesn't stall threads
				lock (m_CostProvider.JobQueue)
				{
					hasWork = m_CostProvider.JobQueue.Count > 0;
					
					if ( hasWork )
						workItem = m_CostProvider.JobQueue.Dequeue();
				}
				
				if ( !hasWork ) // Wait for signal
				{
					m_CostProvider.m_WorkSignal.WaitOne();
				}
				else
				{
					TimeCostRow costTime = CalculateRow(workItem);
					m_CostProvider.AddResultMatrix(workItem, costTime);
				}
			}
		}

		private TimeCostRow CalculateRow( RowTimeKey workItem )
		{
			TimeCostRow timeCost = new TimeCostRow();
			// Keys whose Time is NO_TRAFFIC_TIME take the no-traffic calculation. All others use
			// the time slot.
			if ( workItem.TrafficMode == TrafficMode.WithTraffic )
				m_Route.CalculateMatrixRowAtTime( out timeCost.costRow, out timeCost.timeRow, workItem.Time, workItem.Row);
			else
				m_Route.CalculateMatrixRowWithoutTraffic( out timeCost.costRow, out timeCost.timeRow, workItem.Row );

			return timeCost;
		}
	}

	/// <summary>
	/// Native route structures.
	/// </summary>
	internal struct link_flags
	{
		public UInt32 bflags;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		public Byte[] cflags;

		public static link_flags PtrToStructure(IntPtr ptr)
		{
			// Equivalent to:
			// return (link_flags)Marshal.PtrToStructure(ptr, typeof(link_flags));
			// 
			// but about 50-60x faster
			//  - Marshalling and allocation are the main issue, and the error checking

			// Make sure you take endianness into account, note bits fields will never
			// have an issue, because they are in little endian, but UInt16 will.
			link_flags result = new link_flags();
			// Layout read here: a 4-byte bflags followed by 12 cflags bytes. Reading bflags in
			// native byte order assumes a little-endian layout.
			unsafe
			{
				result.bflags = *(UInt32*)ptr;
				byte* ptr_b = (Byte*)ptr + 4;
				result.cflags = new byte[12];
				for (int i = 0; i < 12; ++i)
				{
					result.cflags[i] = *ptr_b;
					++ptr_b;
				}

			}

			return result;
		}
	}
}
namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Stores speed limits associated with speed categories
	/// </summary>
	public class SpeedLimitTable
	{
		private SpeedUnit defaultUnit;
		private double[] speeds;
		/// <summary>
		/// Creates a new SpeedLimit table with the specified default speed unit
		/// </summary>
		/// <param name="unit"></param>
		public SpeedLimitTable(SpeedUnit unit)
		{
			defaultUnit = unit;
			// Eight speeds for categories 1 to 8, fastest first. Any unit other than km/h gets the
			// mph table.
			if (unit == SpeedUnit.KilometersPerHour)
				speeds = new double[] { 140.0, 120.0, 100.0, 80.0, 60.0, 50.0, 30.0, 10.0 };
			else
				speeds = new double[] { 85.0, 65.0, 55.0, 50, 35.0, 25.0, 15.0, 5.0 };
		}

		private int speedCatIndex(char speedCat)
		{
			// Only single digits '1' to '8' are accepted. Any other non-digit character throws a
			// FormatException from int.Parse.
			int index = int.Parse(speedCat.ToString());
			if ( index < 1 || index > 8 )
				throw new IndexOutOfRangeException("speedCat should be in the range 1-8");

			return index - 1;
		}
		#region Property inspectors

		/// <summary/>
		public SpeedUnit DefaultUnit
		{
			get { return defaultUnit; }
		}
		#endregion

		#region Public accessors and mutators

		/// <summary>
		/// Gets the speed limit corresponding to a given speed catagory
		/// </summary>
		/// <param name="speedCat">Speed category</param>
		/// <returns>The speed limit corresponding to the speed category</returns>
		[Unobfuscated]
		internal double GetSpeed(char speedCat)
		{
			return this[speedCat];
		}

		internal double this[char speedCat]
		{
			get { return this.speeds[speedCatIndex(speedCat)]; }
			set
			{
				// A new speed must round back to its own category. For example, setting category
				// '3' in km/h accepts values from 90.01 to 100.
				if ( GetSpeedCat(value, DefaultUnit) != speedCat )
					throw new ArgumentOutOfRangeException(String.Format("Cannot set SpeedCat {0} to {1}. The assigned value must be consistent with GetSpeedCat", speedCat, value));

				this.speeds[speedCatIndex(speedCat)] = value;
			}
		}

		/// <summary>
		/// Gets the speed limit corresponding to a given speed catagory in the given units
		/// </summary>
		/// <param name="speedCat">Speed category</param>
		/// <param name="speedUnit">Unit to convert the result to</param>
		/// <returns>The speed limit corresponding to the speed category in the given units</returns>
		public double GetSpeedLimit(char speedCat, SpeedUnit speedUnit)
		{
			return MathUtil.ConvertUnits(this[speedCat], defaultUnit, speedUnit);
		}

		/// <summary>
		/// Gets the speed limit corresponding to a given speed catagory in the default units
		/// </summary>
		/// <param name="speedCat">Speed category</param>
		/// <returns>The speed limit corresponding to the speed cagetory in the default units</returns>
		public double GetSpeedLimit(char speedCat)
		{
			return this[speedCat];
		}

		/// <summary>
		/// Returns the speed category corresponding to the given speed and unit
		/// </summary>
		/// <param name="speed">Spped</param>
		/// <param name="unit">Unit</param>
		/// <returns>Speed category character</returns>
		public static char GetSpeedCat(double speed, SpeedUnit unit)
		{
			// Rounds up before choosing a category. In km/h, 100.2 becomes 101, which is category
			// '2'.
			if (unit == SpeedUnit.KilometersPerHour)
				return GetKPHSpeedCat((uint)Math.Ceiling(speed));
			else
				return GetMPHSpeedCat((uint)Math.Ceiling(MathUtil.ConvertUnits(speed, unit, SpeedUnit.MilesPerHour)));
		}

		internal static char GetMPHSpeedCat(uint speed)
		{
			// Lower bounds for each mph category: 8 below 6, 7 from 6, 6 from 21, 5 from 31, 4
			// from 41, 3 from 55, 2 from 65, 1 from 81.
			if (speed >= 6)
			{
				if (speed >= 21)
				{
					if (speed >= 31)
					{
						if (speed >= 41)
						{
							if (speed >= 55)
							{
								if (speed >= 65)
								{
									if (speed >= 81)
										return '1';
									else
										return '2';
								}
								else
									return '3';
							}
							else
								return '4';
						}
						else
							return '5';
					}
					else
						return '6';
				}
				else
					return '7';
			}
			else
				return '8';
		}

		internal static char GetKPHSpeedCat(uint speed)
		{
			// Lower bounds for each km/h category: 8 below 11, 7 from 11, 6 from 31, 5 from 51, 4
			// from 71, 3 from 91, 2 from 101, 1 from 131.
			if (speed >= 11)
			{
				if (speed >= 31)
				{
					if (speed >= 51)
					{
						if (speed >= 71)
						{
							if (speed >= 91)
							{
								if (speed >= 101)
								{
									if (speed >= 131)
										return '1';
									else
										return '2';
								}
								else
									return '3';
							}
							else
								return '4';
						}
						else
							return '5';
					}
					else
						return '6';
				}
				else
					return '7';
			}
			else
				return '8';
		}
		#endregion
	}
}
