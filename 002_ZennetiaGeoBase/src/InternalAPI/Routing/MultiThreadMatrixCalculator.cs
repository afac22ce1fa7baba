/*
 * Computes a block of rows of a stop-to-stop route matrix on worker threads and reports rows
 * through RowCalculated. CalculateRows either widens the block to all rows or allocates compact
 * arrays for the reverse entries of the other rows, then starts one worker per offset and joins
 * them. Each worker loads or builds a RouteMatrix, optionally backed by a per-partition journal
 * file, computes every numThreads-th row of the block, reports it and fills the reverse entries.
 * Afterwards the remaining rows are reported from those arrays, and a stored worker exception is
 * rethrown last.
 */
using System;
using System.Threading;
using System.Linq;
using System.IO;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Concurrency;

using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Internal.Routing;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
	internal class MultiThreadMatrixCalculator : IMatrixCalculator, IRowCalculator, ICancellable
	{
		private static readonly ILogger Logger = Log.WithCategory("FastRouteMatrix");
		/// <summary>
		/// Fraction of all stops that the requested row range must exceed for CalculateRows to
		/// compute the full matrix; compared against (last - first + 1) / stops.Length.
		/// </summary>
		private readonly double _addingRebuildThreshold;

		/// <summary>
		/// Set by a worker when its run throws; CalculateRows rethrows it after joining all threads
		/// and reporting the outside rows. If several workers fail, the last write wins.
		/// </summary>
		private volatile Exception _exception;
		/// <summary>
		/// Polled by workers before each row; volatile so a Cancel from another thread is seen
		/// without a lock.
		/// </summary>
		private volatile bool _cancelled;

		/// <summary>
		/// Reverse-direction entries for rows outside the requested range, indexed [outside row,
		/// range column], with outside rows after the range shifted down by the range length. Left
		/// at 0x0 when all rows are computed.
		/// </summary>
		private double[,] _times = new double[0,0];
		private double[,] _distances = new double[0,0];

		/// <summary>
		/// Distance in meters at or below which a reverse entry is routed separately instead of
		/// copied from the forward value; also compared with the stops' bounding box to choose full
		/// computation.
		/// </summary>
		private double _sameDistanceThreshold;
		private string _journalFileName = string.Empty;
		private LinkCost _maxCost;
		private int _maxStops;
		/// <summary>
		/// Held for a worker's whole run when a journal file name is set.
		/// </summary>
		private readonly object _journalLock = new object();
		/// <summary>
		/// Serializes RowCalculated invocations, so handlers never run concurrently even though
		/// workers and the calling thread both raise the event.
		/// </summary>
		private readonly object _rowLock = new object();

		private LatLon[] _locationsToCalculate;

		private VehicleSpec _vehicleSpec;
		private bool _obeyConstraints;
		private DateTime _currentTime;
		private uint _numThreads;
		private RoutingStrategy _strategy;

		/// <summary>
		/// Checks the route-matrix license before storing anything; rowHandler stays attached to
		/// RowCalculated, so it receives rows from every later Calculate call.
		/// </summary>
		internal MultiThreadMatrixCalculator(RoutingStrategy strategy, VehicleSpec vehicleSpec, bool obeyConstraints, DateTime currentTime, uint numThreads,
											 LinkCost maxCost, int maxStops, LatLon[] locationsToCalculate, double sameDistanceThreshold, EventHandler<RowCalculatedEventArgs> rowHandler, string journalFileName, double addingRebuildThreshold)
		{
			GeoBaseLicense.CheckCanUseRouteMatrices();
			this._strategy = strategy;
			this._vehicleSpec = vehicleSpec;
			this._numThreads = numThreads;
			this._maxCost = maxCost;
			this._maxStops = maxStops;
			this._locationsToCalculate = locationsToCalculate;
			this._sameDistanceThreshold = sameDistanceThreshold;
			this._obeyConstraints = obeyConstraints;
			this._currentTime = currentTime;
			this._journalFileName = journalFileName;
			this._addingRebuildThreshold = addingRebuildThreshold;

			this.RowCalculated += rowHandler;
		}

		/// <summary>
		/// firstRow and lastRow are inclusive stop indices; partition only picks the journal file
		/// suffix.
		/// </summary>
		public void Calculate(RouteStop[] stops, uint firstRow, uint lastRow, uint partition)
		{
		    if (firstRow > lastRow)
		        throw new IndexOutOfRangeException("firstRowToCalculate > lastRowToCalculate");

			this.CalculateRows(stops, firstRow, lastRow, partition);
		}



		public event EventHandler<RowCalculatedEventArgs> RowCalculated;

		/// <summary>
		/// Workers see the flag before their next row and return quietly; CalculateRows still
		/// reports the rows outside the range and raises no cancellation error.
		/// </summary>
		public void Cancel()
		{
			this._cancelled = true;
		}

		/// <summary>
		/// Only Cancel is supported; this request always throws NotImplementedException.
		/// </summary>
		void ICancellable.RequestReturn()
		{
			throw new NotImplementedException(String.Format("Early return is not implemented for {0}", this.GetType().Name));
		}


		protected void OnRowCalculated(object sender, int slotNo, LatLon location, Cost[] costs)
		{
		    lock (this._rowLock)
		    {
		        // Copying the delegate inside the lock means the null check and the call use the
		        // same subscriber list.
		        EventHandler<RowCalculatedEventArgs> handler = this.RowCalculated;
		        if (handler != null)
		        {
		            RowCalculatedEventArgs arg = new RowCalculatedEventArgs(slotNo, location, costs);
		            handler(sender, arg);
		        }
		    }
		}


		/// <summary>
		/// Stores the reverse entry for a pair whose row lies outside [first, last] and whose
		/// column lies inside, rebasing indices into the compact arrays. Example with first 3, last
		/// 5: row 7 goes to array row 4 and column 4 to array column 1, while rows 0-2 keep their
		/// index.
		/// </summary>
		private void SetOppositeElement(uint first, uint last,
                                        uint row, uint column, double time, double distance, RouteStop start, RouteStop stop,
										VehicleSpec vehicleSpec, RoutingStrategy strategy, DateTime currentTime, LinkCost maxCost)
		{
		    if (row > last)
				row -= (last - first + 1);

			column -= first;

		    // Beyond the threshold the forward time and distance are reused as the reverse value;
		    // at or below it a separate route is computed.
		    if (distance > this._sameDistanceThreshold)
		    {
		        this._distances[row, column] = distance;
		        this._times[row, column] = time;
		    }
		    else
		    {

		        try
		        {
		            // start is the outside stop and stop the range stop, so this route runs
		            // opposite to the row that produced the forward value.
		            Route r = new Route(start, stop);
		            r.Strategy = strategy;
		            r.VehicleSpec = vehicleSpec;
		            r.CurrentTime = currentTime;
		            double linkDistance;
		            TimeSpan span;
		            r.GetTimeAndDistance(DistanceUnit.METERS, out linkDistance, out span, maxCost);

		            this._times[row, column] = span.TotalSeconds;
		            this._distances[row, column] = linkDistance;
		        }
		        catch (RouteNotFoundException)
		        {
		            // An unreachable pair is recorded as infinite time and distance, and the
		            // worker carries on.
		            _times[row, column] = Double.PositiveInfinity;
		            this._distances[row, column] = Double.PositiveInfinity;
		        }
		    }
		}


		/// <summary>
		/// Returns null when the file does not exist, or when loading fails with one of the four
		/// journal or data errors, which are logged; any other exception propagates to the caller.
		/// </summary>
		private RouteMatrix TryLoadJournal(string journalName, RoutingStrategy strategy)
		{
			RouteMatrix matrix=null;
			if(File.Exists(journalName))
			{
				try
				{
					matrix = new RouteMatrix(strategy, journalName);	
				}
				catch(JournalDataSetHashNotEqual ex)
				{
					Logger.Error("Unable to load journal file. {0}", ex.Message);
					matrix = null;
				}
				catch(JournalVersionUnsupported ex)
				{
					Logger.Error("Unable to load journal file. {0}", ex.Message);
					matrix = null;
				}
				catch(JournalTooOldException ex)
				{
					Logger.Error("Unable to load journal file. {0}", ex.Message);
					matrix = null;
				}
				catch(DataProblemException ex)
				{
					Logger.Error("Unable to load journal file. {0}", ex.Message);
					matrix = null;
				}
			}
			return matrix;
		}

		/// <summary>
		/// No stops means no journal. An existing file is updated, otherwise a new one is created;
		/// any exception on either path is logged and yields null, so the caller falls back to an
		/// in-memory matrix.
		/// </summary>
		private RouteMatrix CreateOrUpdateJournalFile(string journalFileName, RouteStop[] stops)
		{
			if(stops.Length==0)
				return null;
			try
			{
				if(File.Exists(journalFileName))
				{
					return UpdateJournalFile(journalFileName, stops);
				}
				else
				{
					return CreateJournalFile(journalFileName, stops);
				}
			}
			catch(Exception ex)
			{
				Logger.Error("Unable to save journal file. {0}", ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Reloads the journal; when it cannot be loaded or holds a different number of stops, the
		/// file is recreated for these stops.
		/// </summary>
		private RouteMatrix UpdateJournalFile(string journalFileName, RouteStop[] stops)
		{
			RouteMatrix matrix = TryLoadJournal(journalFileName, this._strategy);
			// if stops count does not match what is in the journal file, create a new one
			if(matrix==null || matrix.Stops.Length !=stops.Length)
			{
				Logger.Error("Unable to update journal file.");
				return CreateJournalFile(journalFileName, stops);
			}
			matrix.AddStops(stops);
			return matrix;
		}

		/// <summary>
		/// A null or empty name gives null. File.Create followed by Close leaves an empty file,
		/// truncating any existing one, before a journal-backed RouteMatrix is built on it.
		/// </summary>
		private RouteMatrix CreateJournalFile(string journalFileName, RouteStop[] stops)
		{
			try
			{
		        if (String.IsNullOrEmpty(journalFileName))
		        {
		            Logger.Warn("No journal file name specified");
		            return null;
		        }
		        FileStream fs = File.Create(journalFileName);
				fs.Close();
			}
			catch(IOException ex)
			{
				Logger.Error("Unable to create journal file. {0}", ex.Message);
				return null;				
			}
			catch(ArgumentException ex)
			{
				Logger.Error("Unable to create journal file. {0}", ex.Message);
				return null;				
			}
			return new RouteMatrix(stops, this._strategy, journalFileName);
		}

		/// <summary>
		/// Worker body: obtains a RouteMatrix for the stops, then for each of its rows computes
		/// forward costs, reports the row and stores reverse entries for stops outside [firstRow,
		/// lastRow]. Rows visited start at firstRow + initialOffset and step by numThreads; e.g.
		/// first 0, last 9, 4 threads and offset 1 give rows 1, 5, 9.
		/// </summary>
		private void CalculateMatrixInt(RouteStop[] stops, RoutingStrategy strategy, VehicleSpec vehicleSpec, bool obeyConstraints, DateTime currentTime, uint numThreads,
										LinkCost maxCost, int maxStops, double sameDistanceThreshold, EventHandler<RowCalculatedEventArgs> rowHandler, uint firstRow, uint lastRow, uint initialOffset, uint partition)
		{
			string jName = this._journalFileName;
			// Each partition uses its own journal file, e.g. name_2 for partition 2; with no name,
			// no file is found or created and an in-memory matrix is used.
			if(jName!=string.Empty)
				jName += "_" + partition;

			RouteMatrix matrix = TryLoadJournal(jName, strategy);
			
			// A loaded journal gets the current stops added; otherwise the file is created, or
			// updated if it exists but failed to load, which recreates it.
			if(matrix!=null)
				matrix.AddStops(stops);
			else
				matrix = CreateOrUpdateJournalFile(jName, stops);
			
			//If journal file doesn't exist or doesn't contain some stops, create matrix from stops
			if (matrix == null)
				matrix = new RouteMatrix(stops, strategy);
			
			// Rows and columns are indexed by position in stops, so the matrix must hold exactly
			// as many stops.
			if(matrix.Stops.Length != stops.Length)
				throw new GeoBaseInternalException(InternalExceptions.MultiThreadMatrixOddNumberOfStops);

			matrix.VehicleSpec = vehicleSpec;
			matrix.ObeyConstraints = obeyConstraints;
			// DateTime.MaxValue means no time was given; the current local time is used, and the
			// same value also goes to SetOppositeElement.
			if(currentTime==DateTime.MaxValue)
				currentTime = DateTime.Now;

			matrix.CurrentTime = currentTime;
			matrix.Strategy = strategy;
			matrix.LocationsToCalculate = this._locationsToCalculate;


			double[] distances = new double[stops.Length];
			double[] times = new double[stops.Length];

			CostType[] order = { CostType.Time, CostType.Distance };
			IPenaltyTranscoder trans = new NoPenaltyTranscoder();
			for (int row = (int)(firstRow+initialOffset); row <= lastRow; row += (int)numThreads)
			{
				// Cancellation is checked once per row; a row already started is finished and
				// reported.
				if (this._cancelled)
					return;

				distances = matrix.Distances(row, maxStops, maxCost);
				times = matrix.Times(row, maxStops, maxCost);

				// Each Cost orders Time before Distance and carries no penalties; the row is
				// reported before its reverse entries are written.
				Cost[] currentCosts = new Cost[distances.Length];
				for (int i = 0; i < stops.Length; ++i)
				{
					currentCosts[i] = new Cost(order, distances[i], times[i], 0, 0, trans);
				}

				OnRowCalculated(this, row, stops[row].Location, currentCosts);

			    // Only columns outside the range need reverse entries, because every range row is
			    // computed forward by some worker. Each worker writes only the array column of its
			    // own row, so workers' writes do not overlap.
			    for (uint i = 0; i < firstRow; ++i)
					SetOppositeElement(firstRow, lastRow, i, (uint)row, times[i], distances[i], stops[i], stops[row], vehicleSpec, strategy, currentTime, maxCost);

				for (uint i = lastRow + 1; i < stops.Length; ++i)
					SetOppositeElement(firstRow, lastRow, i, (uint)row, times[i], distances[i], stops[i], stops[row], vehicleSpec, strategy, currentTime, maxCost);
			}
		}

		private ParameterizedThreadStart CalculateMatrix(RouteStop[] stops, RoutingStrategy strategy, VehicleSpec vehicleSpec, bool obeyConstraints, DateTime currentTime, uint numThreads,
														 LinkCost maxCost, int maxStops, double sameDistanceThreshold, EventHandler<RowCalculatedEventArgs> rowHandler, uint firstRow, uint lastRow, uint initialOffset, uint partition)
		{
			// Wraps a worker run as a thread start; the thread argument is ignored, and any
			// exception is recorded in _exception instead of escaping the thread.
			return delegate(object val)
			{
			    try
			    {
			        // With a journal, workers run one at a time under the lock because they share
			        // the journal file. Each worker still takes only every numThreads-th row from
			        // its own offset.
			        if (!String.IsNullOrEmpty(this._journalFileName))
			        {
			            lock (this._journalLock)
			            {
			                CalculateMatrixInt(stops, strategy, vehicleSpec, obeyConstraints, currentTime, numThreads, maxCost,
			                                   maxStops, sameDistanceThreshold, rowHandler, firstRow, lastRow, initialOffset,
			                                   partition);
			            }
			        }
			        else
			        {
			            CalculateMatrixInt(stops, strategy, vehicleSpec, obeyConstraints, currentTime, numThreads, maxCost,
			                               maxStops, sameDistanceThreshold, rowHandler, firstRow, lastRow, initialOffset,
			                               partition);
			        }
			    }
			    catch (Exception ex)
			    {
			        _exception = ex;
			    }
			};
		}

		private void CalculateRows(RouteStop[] stops, uint first, uint last, uint partition)
		{
		    // if the specified square is small relative to the entire range, just load all rows into the instance
			bool receiveAllRows = false;
		    // Box extents in degrees are converted to meters through radians for comparison with
		    // the same-distance threshold.
		    BoundingBox bb = new BoundingBox(ArrayUtils.ConvertAll(stops, stop => stop.Location));
			// When the stops spread wider and taller than the threshold, all rows are computed;
			// otherwise only if the range covers more than _addingRebuildThreshold of the stops
			// and holds more than one row. Example: 100 stops, rows 10-39 and threshold 0.25 give
			// 30/100 = 0.3, so all rows.
			if (_sameDistanceThreshold < MathUtil.DistToUnits(MathUtil.UnitsToRadians(bb.Width, DistanceUnit.DEGREES), DistanceUnit.METERS) &&
	            _sameDistanceThreshold < MathUtil.DistToUnits(MathUtil.UnitsToRadians(bb.Height, DistanceUnit.DEGREES), DistanceUnit.METERS))
			{
				receiveAllRows = true;
			}
			else
				receiveAllRows = ((float)last - first + 1) / stops.Length > _addingRebuildThreshold && (float)last - first + 1 > 1;

		    if (receiveAllRows)
			{
				// With the range widened to every stop, the loops that report outside rows run
				// zero times and the compact arrays are not used.
				first = 0;
				last = (uint) (stops.Length - 1);
			}
			else
			{
				// One array row per stop outside the range, one column per range row; e.g. 10
				// stops with range 3-5 gives 7 x 3.
				_times = new double[stops.Length - (last - first + 1), (int)(last - first)+1];
				_distances = new double[stops.Length - (last - first + 1), (int)(last - first)+1];
			}

			Thread[] threads = new Thread[_numThreads];
			// No more threads than rows in the range; thread i gets offset i, so together the
			// offsets cover every range row once.
			uint maxThreads = ((last - first + 1) < _numThreads) ? (last - first + 1) : _numThreads;
			for (uint i = 0; i < maxThreads; ++i)
			{
				ParameterizedThreadStart threadStart = CalculateMatrix(stops, _strategy, _vehicleSpec, _obeyConstraints, _currentTime, _numThreads, _maxCost, _maxStops, _sameDistanceThreshold, RowCalculated, first, last, i, partition);

				Thread runner = GBThread.CreateThread(threadStart, Repository.CurrentRepositoryOrNull, "Matrix Runner", ThreadPriority.BelowNormal);

				threads[i] = runner;
				// The worker ignores this argument; its offset was captured when the delegate was
				// built.
				runner.Start(i);
			}

			// Joining every worker before reading the compact arrays ensures all reverse entries
			// are written.
			for (int i = 0; i < maxThreads; ++i)
			    threads[i].Join();

			IPenaltyTranscoder trans = new NoPenaltyTranscoder();
			CostType[] order = { CostType.Time, CostType.Distance };
			// For rows before first, the compact row index equals the row. Buffer.BlockCopy counts
			// bytes, 8 per double, and places the range columns at indices first..last of the full
			// row; all other entries stay 0.
			for (int row = 0; row < first; ++row)
			{
				double[] distances = new double[stops.Length];
				double[] times = new double[stops.Length];
				Buffer.BlockCopy(_distances, row * ((int) (last - first) + 1) * 8, distances, (int) first * 8,
				                 ((int) (last - first) + 1) * 8);
				Buffer.BlockCopy(_times, row * ((int) (last - first) + 1) * 8, times, (int) first * 8,
				                 ((int) (last - first) + 1) * 8);

				Cost[] allCosts = new Cost[stops.Length];
				for (int i = 0; i < stops.Length; i++)
				{
					allCosts[i] = new Cost(order, distances[i], times[i], 0, 0, trans);
				}

				OnRowCalculated(this, row, stops[row].Location, allCosts);
			}

			for (int row = (int) last + 1; row < stops.Length; ++row)
			{
				double[] distances = new double[stops.Length];
				double[] times = new double[stops.Length];
				// Rows after last sit at compact index row - (last - first + 1); e.g. first 3,
				// last 5 and row 7 start at byte (7 - 5 + 3 - 1) * 3 * 8 = 96, compact row 4.
				Buffer.BlockCopy(_distances, (int)((row - last + first - 1) * (last - first + 1) * 8), distances, (int)first * 8,
                    ((int) (last - first) + 1) * 8);
				Buffer.BlockCopy(_times, (int)((row - last + first - 1) * (last - first + 1) * 8), times, (int)first * 8,
                    ((int) (last - first) + 1) * 8);

				Cost[] allCosts = new Cost[stops.Length];
				for (int i = 0; i < stops.Length; i++)
				{
					allCosts[i] = new Cost(order, distances[i], times[i], 0, 0, trans);
				}


				OnRowCalculated(this, row, stops[row].Location, allCosts);
			}

			// A worker failure surfaces only here, after every outside row has been reported.
			if (_exception != null)
				throw _exception;
		}
	}
}
