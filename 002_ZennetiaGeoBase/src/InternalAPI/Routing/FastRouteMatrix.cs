/*
 * Builds and serves a square table of travel costs between route stops, where each stop has a slot
 * number and a partition. Adding stops appends slots and marks a row range for recalculation.
 * Initialize then tries each matrix type in the fallback order: it either reloads rows from a
 * matrix file, or drives a multithreaded calculator whose per-row callback ProcessRow merges
 * results under a static lock. Rows land in jagged in-memory arrays or are streamed into a
 * temporary file, and ProcessMatrix then saves or copies the result and raises MatrixCalculated.
 * Most settings can only change while the matrix type is NoMatrix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    public class FastRouteMatrix : IRouteMatrix, IDisposable, IStreamingMatrix, IRowCalculator, ICancellable, IRouteMatrixAPI
    {
        /// <summary>
        /// Written as the first byte of a persisted matrix file and compared on reload; a file with
        /// any other first byte is ignored and the matrix is calculated instead.
        /// </summary>
        private readonly int _persistenceVersionNum = 2;
        /// <summary>
        /// Matrix types that Initialize tries in turn; the first one that completes without
        /// throwing ends the loop. The default tries reading a saved file before calculating with
        /// threads.
        /// </summary>
        private RouteMatrixType[] _fallbackOrder = _defaultFallbackOrder;
        private RoutingStrategy _strategy;
        private RouteStop[] _stops = new RouteStop[0];
        private bool _persist;
        private VehicleSpec _vehicleSpec;
        private int _numThreads = Environment.ProcessorCount;
        private bool _obeyConstraints;
        private LinkCost _maxCost = LinkCost.Infinite;
        private LatLon[] _locationsToCalculate;
        private string _journalFileName = string.Empty;
        private IMatrixCalculator _rm;
        /// <summary>
        /// Holds the name with the ".gb" suffix already added by the FileName setter; while empty,
        /// every file read, save and streaming step is skipped.
        /// </summary>
        private volatile string _fileName = string.Empty;
        private string _path = string.Empty;
        /// <summary>
        /// Temporary file that calculated rows are appended to when KeepInMemory is off and a file
        /// name is set; CreateTemporaryHeader opens it and DeleteTemporaryFile removes it.
        /// </summary>
        private FileMatrix _fileMatrix;
        private int _maxStops = int.MaxValue;
        /// <summary>
        /// Maps a stop's index within the partition currently being calculated to its global slot;
        /// it is filled only while RequestCalculation or TryLoadRouteMatrixFromFile is feeding rows
        /// to ProcessRow.
        /// </summary>
        private List<int> _offsets;
        private float _symmetryThreshold = 15000f;
        private double _addingRebuildThreshold = 0.03f;
        /// <summary>
        /// Decides whether the event raisers start each subscriber on its own task or call the
        /// handlers directly on the calculating thread.
        /// </summary>
        private bool _isAsync;
        private DateTime _currentTime = DateTime.MaxValue;
        /// <summary>
        /// Jagged cost tables indexed [from slot][to slot]; they are filled only when KeepInMemory
        /// is set, and stay zero-length for cost types that were not requested.
        /// </summary>
        private double[][] _times = new double[0][];
        private double[][] _distances = new double[0][];
        private uint[][] _penalties = new uint[0][];
        private volatile bool _keepInMemory;
        /// <summary>
        /// Only the listed cost types are stored and served; Penalty is not in the default list, so
        /// Penalties and GetPenaltyCode throw unless the constructor is given it.
        /// </summary>
        private List<CostType> _costTypes = new List<CostType> {CostType.Distance, CostType.Time, CostType.Abstract};
        private RouteMatrixType _matrixType;
        /// <summary>
        /// Inclusive slot range whose rows and columns are being recalculated; cells outside it are
        /// copied from the previous result. Volatile because AddStatusPercentage reads these from
        /// other threads.
        /// </summary>
        private volatile uint _firstRow;
        private volatile uint _lastRow;
        private volatile uint _rowsDone;
        /// <summary>
        /// Marker values placed in cells that have no calculated cost; ProcessRow and
        /// ProcessEmptyRow start every row filled with them.
        /// </summary>
        public const double EmptyDistance = 4294967294.0;
        public const double EmptyTime = float.MaxValue;
        public const uint EmptyPenalty = uint.MaxValue;
        private static readonly ILogger Logger = Log.WithCategory("FastRouteMatrix");
        private static RouteMatrixType[] _defaultFallbackOrder = new[] { RouteMatrixType.FileMatrix, RouteMatrixType.MultiThreadMatrix };

        /// <summary>
        /// Maps each stop location to its slot; this map is what lets a repeated location resolve
        /// to the slot it already has.
        /// </summary>
        protected Dictionary<LatLon, int> _locations = new Dictionary<LatLon, int>();
        /// <summary>
        /// Partition number of each slot, kept parallel to _stops.
        /// </summary>
        private int[] _partitions = new int[0];
        /// <summary>
        /// Busy while Initialize runs; another Initialize that sees Busy throws
        /// FastRouteMatrixIsBusyException.
        /// </summary>
        private RouteMatrixState _matrixState = RouteMatrixState.Ready;
        protected double _maxDistance = double.PositiveInfinity;
        protected double _maxTime = double.PositiveInfinity;
        /// <summary>
        /// Static, so row callbacks and run completion of every instance in the process are
        /// serialized through this one lock.
        /// </summary>
        private static readonly object _callbackLock = new object();
        private IPenaltyTranscoder _transcoder = new NoPenaltyTranscoder();
        private bool _disposed;

        public event EventHandler<RowCalculatedEventArgs> RowCalculated;

        public event EventHandler<MatrixEventArgs> MatrixCalculated;

        public event EventHandler<MatrixEventArgs> MatrixCalculating;

        /// <summary>
        /// A non-empty costTypes list replaces the default cost types. Every given stop goes into
        /// partition 0, and a location given twice shares one slot. No calculation starts here.
        /// </summary>
        public FastRouteMatrix(RouteStop[] stops, params CostType[] costTypes)
        {
            if (costTypes.Length > 0)
            {
                _costTypes = new List<CostType>(costTypes);
            }

#pragma warning disable 0612
            int[] resolvedStopLocations;
            AddStopsToPartition(stops, 0, out resolvedStopLocations);
#pragma warning restore 0612
        }

        public FastRouteMatrix()
        {
            _stops = new RouteStop[0];
        }

        /// <summary>
        /// Has no CheckState guard, so it can be replaced at any time; Initialize reads it when its
        /// fallback loop begins.
        /// </summary>
        public RouteMatrixType[] FallbackOrder
        {
            set { _fallbackOrder = value; }
        }

        public RouteMatrixType MatrixType
        {
            get { return _matrixType; }
        }

        public RouteMatrixState MatrixState
        {
            get { return _matrixState; }
        }

        public float SymmetryThreshold
        {
            get { return _symmetryThreshold; }
            set { _symmetryThreshold = value; }
        }

        public double AddingRebuildThreshold
        {
            get { return _addingRebuildThreshold; }
            set { _addingRebuildThreshold = value; }
        }

        /// <summary>
        /// Directory that GetFileName combines with the file name and where the temporary file is
        /// created; the persistable cache file written by MultiThreadMatrix uses a bare name and
        /// does not use it.
        /// </summary>
        public string Path
        {
            set
            {
                CheckState("Path");
                _path = value;
            }
        }

        /// <summary>
        /// Chooses between in-memory tables, which serve every read from arrays, and streaming rows
        /// into a temporary file that ProcessMatrix copies to FileName.
        /// </summary>
        public bool KeepInMemory
        {
            set
            {
                CheckState("KeepInMemory");
                _keepInMemory = value;
            }
        }

        /// <summary>
        /// The suffix is appended here, so setting "depot" stores "depot.gb"; a null or empty name
        /// gets no suffix.
        /// </summary>
        public string FileName
        {
            set
            {
                CheckState("FileName");
                _fileName = value;

                if (!String.IsNullOrEmpty(_fileName))
                {
                    _fileName += ".gb";
                }
            }
        }

        public RouteStop[] Stops
        {
            get { return _stops; }
        }

        public DateTime CurrentTime
        {
            set
            {
                CheckState("CurrentTime");
                _currentTime = value;
            }
        }

        public bool ObeyConstraints
        {
            set
            {
                CheckState("ObeyConstraints");
                _obeyConstraints = value;
            }
        }

        public LatLon[] LocationsToCalculate
        {
            set
            {
                CheckState("LocationsToCalculate");
                _locationsToCalculate = value;
            }
        }

        public RoutingStrategy Strategy
        {
            get { return _strategy; }
            set
            {
                CheckState("Strategy");
                _strategy = value;
            }
        }

        /// <summary>
        /// Clamped to uint.MaxValue before conversion because the default, positive infinity, would
        /// make Convert.ToUInt32 throw; an unset limit therefore reads as 4294967295. The setter
        /// has no CheckState guard.
        /// </summary>
        public uint MaxDistance
        {
            get
            {
                return Convert.ToUInt32(Math.Min(_maxDistance,
                    Convert.ToDouble(EmptyPenalty)));
            }
            set { _maxDistance = value; }
        }

        /// <summary>
        /// Limit in minutes: ClampTimeIfNecessary multiplies it by 60 to compare it with stored
        /// seconds. While unset, the getter returns float.MaxValue.
        /// </summary>
        public float MaxTime
        {
            get
            {
                return Convert.ToSingle(Math.Min(_maxTime,
                    Convert.ToDouble(float.MaxValue)));
            }
            set { _maxTime = value; }
        }

        /// <summary>
        /// Expresses residential street avoidance as the vehicle type, where StraightTruck means
        /// avoid. The private setter, used after a matrix file is loaded, switches back to Default
        /// only if the vehicle is currently StraightTruck, and leaves any other type untouched.
        /// </summary>
        public FastRouteMatrixSettings ExtraSettings
        {
            get
            {
                FastRouteMatrixSettings settings = new FastRouteMatrixSettings();
                settings.HasAvoidResidentialStreets = VehicleSpec.VehicleType ==
                                                      VehicleType.StraightTruck;
                return settings;
            }
            private set
            {
                if (value.HasAvoidResidentialStreets)
                {
                    _vehicleSpec.VehicleType = VehicleType.StraightTruck;
                }
                else if (VehicleSpec.VehicleType ==
                         VehicleType.StraightTruck)
                {
                    _vehicleSpec.VehicleType = VehicleType.Default;
                }
            }
        }

        /// <summary>
        /// Same mapping as ExtraSettings; like it, this has no CheckState guard, so it can change
        /// the vehicle type after a calculation.
        /// </summary>
        public bool AvoidResidentialStreets
        {
            get
            {
                return VehicleSpec.VehicleType ==
                       VehicleType.StraightTruck;
            }
            set
            {
                if (value)
                {
                    _vehicleSpec.VehicleType = VehicleType.StraightTruck;
                }
                else if (VehicleSpec.VehicleType ==
                         VehicleType.StraightTruck)
                {
                    _vehicleSpec.VehicleType = VehicleType.Default;
                }
            }
        }

        /// <summary>
        /// Initialize copies this spec for the calculator, and CreateTemporaryHeader writes it into
        /// the temporary file header.
        /// </summary>
        public VehicleSpec VehicleSpec
        {
            get { return _vehicleSpec; }
            set
            {
                CheckState("VehicleSpec");
                _vehicleSpec = value;
            }
        }

        [Obsolete("This is no longer used")]
        public string ChServer { get; set; }

        [Obsolete("This is no longer used")]
        public int ChServerPort { get; set; }

        /// <summary>
        /// When set, a MultiThreadMatrix run first tries the cache file named from the stop
        /// locations and writes that file afterwards; it requires KeepInMemory.
        /// </summary>
        public bool Persist
        {
            set
            {
                CheckState("Persist");
                _persist = value;
            }
        }

        /// <summary>
        /// Gets the same ".gb" suffix as FileName and is passed to the calculator as it is.
        /// </summary>
        public string JournalFileName
        {
            set
            {
                CheckState("JournalFileName");
                _journalFileName = value;

                if (!String.IsNullOrEmpty(_journalFileName))
                {
                    _journalFileName += ".gb";
                }
            }
        }

        public LinkCost MaxCost
        {
            set
            {
                CheckState("MaxCost");
                _maxCost = value;
            }
        }

        /// <summary>
        /// Passed to the calculator; the Times and Distances overloads that take a maxStops
        /// argument do not use it.
        /// </summary>
        public int MaxStops
        {
            set
            {
                CheckState("MaxStops");
                _maxStops = value;
            }
        }

        /// <summary>
        /// Slot count; the ushort cast matches the ushort slot numbers taken by the slot-based
        /// lookups.
        /// </summary>
        public ushort Size
        {
            get { return (ushort)_stops.Length; }
        }

        public bool AreSlotNumbersConstant
        {
            get { return true; }
        }

        /// <summary>
        ///     Sets the number of threads to use when calculating the matrix.
        /// </summary>
        /// The default is the number of available cpu cores.
        public int NumThreads
        {
            // Values below 1 are replaced by the processor count when Initialize creates the
            // calculator.
            get { return _numThreads; }
            set { _numThreads = value; }
        }

        /// <summary>
        ///     Synchronously creates the matrix.
        ///     Blocks until done.
        /// </summary>
        public void Create()
        {
            _isAsync = false;
            _firstRow = 0;
            // Full range: every row and column is recalculated. With no stops, Size - 1 is -1 and
            // the uint cast turns it into uint.MaxValue.
            _lastRow = (uint)(Size - 1);
            // Unlike CreateAsync, the synchronous path clears the matrix type first, and
            // exceptions thrown by Initialize reach the caller.
            _matrixType = RouteMatrixType.NoMatrix;
            Initialize(Repository.CurrentThreadRepository, _firstRow, _lastRow);
        }

        /// <summary>
        ///     Asynchronously creates the matrix in a seperate thread.
        /// </summary>
        public Thread CreateAsync()
        {
            // Events raised during this run are delivered to subscribers on separate tasks because
            // _isAsync is set.
            _isAsync = true;
            _firstRow = 0;
            _lastRow = (uint)(Size - 1);
            // Captured on the calling thread because the repository is held per thread; Initialize
            // installs it on the worker before any routing happens.
            Repository repo = Repository.CurrentThreadRepository;

            ThreadStart ts = () =>
            {
                try
                {
                    // The lambda reads _firstRow and _lastRow when the thread runs, not when the
                    // lambda is created.
                    Initialize(repo, _firstRow, _lastRow);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to create matrix asynchronously. {0}", ex.Message);
                }
            };

            var thread = new Thread(ts)
            {
                Name = "FastRouteMatrix Factory"
            };

            // Failures are only logged inside the thread. Callers learn the outcome by joining the
            // returned thread, from the MatrixCalculated event, or from MatrixType, which ends as
            // NoMatrix when every fallback failed.
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Returns the row of travel seconds from slot stopNumber to every slot. In memory it
        /// returns the stored row array itself. In file mode it opens a lookup on every call and
        /// reads Size cells. Any other mode throws.
        /// </summary>
        public double[] Times(int stopNumber)
        {
            if (!_costTypes.Contains(CostType.Time))
            {
                throw new RouteMatrixOperationNotSupportedException(
                    "Tried to get times on matrix which doesn't contain time costs.");
            }

            if (_keepInMemory)
            {
                return _times[stopNumber];
            }

            if (MatrixType == RouteMatrixType.FileMatrix)
            {
                FileMatrixLookup reader = FileMatrixLookup.Create(GetFileName(), string.Empty);

                double[] result = new double[Size];
                InitRow(result, EmptyTime);

                // Cells are addressed through the file's own location list, so slot i here means
                // the i-th location stored in the file.
                LatLon[] locations = reader.Locations.ToArray();
                for (int to = 0; to < Size; to++)
                {
                    TimeAndDistance? timeAndDistance = reader.GetTimeAndDistance(locations[stopNumber],
                        locations[to]);
                    result[to] = timeAndDistance.Value.Time.TotalSeconds;
                }

                return result;
            }

            throw new RouteMatrixOperationNotSupportedException(
                "There is no source to read Times from. Please specify KeepInMemory = true or provide a valid matrix FileName");
        }

        /// <summary>
        /// maxStops and maxCost are not used; the full row is returned.
        /// </summary>
        public double[] Times(int stopNumber, int maxStops, LinkCost maxCost)
        {
            return Times(stopNumber);
        }

        /// <summary>
        /// Same sources and lookup order as Times, returning the distance row instead.
        /// </summary>
        public double[] Distances(int stopNumber)
        {
            if (!_costTypes.Contains(CostType.Distance))
            {
                throw new RouteMatrixOperationNotSupportedException(
                    "Tried to get distance on matrix which doesn't contain distance costs.");
            }

            if (_keepInMemory)
            {
                return _distances[stopNumber];
            }

            if (MatrixType == RouteMatrixType.FileMatrix)
            {
                FileMatrixLookup reader = FileMatrixLookup.Create(GetFileName(), string.Empty);

                double[] result = new double[Size];
                InitRow(result, EmptyDistance);

                LatLon[] locations = reader.Locations.ToArray();
                for (int to = 0; to < Size; to++)
                {
                    TimeAndDistance? timeAndDistance = reader
                        .GetTimeAndDistance(locations[stopNumber], locations[to]);

                    result[to] = timeAndDistance.Value.Distance;
                }

                return result;
            }

            throw new RouteMatrixOperationNotSupportedException(
                "There is no source to read Distances from. Please specify KeepInMemory = true or provide a valid matrix FileName");
        }

        public double[] Distances(int stopNumber, int maxStops, LinkCost maxCost)
        {
            return Distances(stopNumber);
        }

        /// <summary>
        /// Penalties are only held in memory and have no file source, so without KeepInMemory this
        /// throws.
        /// </summary>
        public uint[] Penalties(int stopNumber)
        {
            if (!_costTypes.Contains(CostType.Penalty))
            {
                throw new RouteMatrixOperationNotSupportedException(
                    "Tried to get penalty on matrix which doesn't contain penalty costs.");
            }

            if (_keepInMemory)
            {
                return _penalties[stopNumber];
            }

            throw new RouteMatrixOperationNotSupportedException(
                "There is no source to read Penalties from. Please specify KeepInMemory = true");
        }

        /// <summary>
        /// Array index i in partitionedStops becomes partition number i, and stopLocations[i][j]
        /// receives the slot of partitionedStops[i][j]. Stops are registered on the calling thread
        /// before the worker starts, so the returned slots can be used at once.
        /// </summary>
        public Thread AddPartitionedStopsAsync(RouteStop[][] partitionedStops, out int[][] stopLocations)
        {
            _isAsync = true;
            int newStops = 0;
            int[][] returnedStopLocations = new int[partitionedStops.Length][];
            for (int partitionIndex = 0; partitionIndex < partitionedStops.Length; partitionIndex++)
            {
                returnedStopLocations[partitionIndex] = new int[partitionedStops[partitionIndex].Length];
#pragma warning disable 0612
                newStops += AddStopsToPartition(partitionedStops[partitionIndex], partitionIndex,
                    out returnedStopLocations[partitionIndex]);
#pragma warning restore 0612
            }

            stopLocations = returnedStopLocations;

            //No new stops have been added so the thread just needs to be wrapped around a process.
            if (newStops == 0)
            {
                // Nothing to calculate, so the thread only finishes the run: ProcessMatrix saves
                // or copies the file when needed and raises MatrixCalculated.
                ThreadStart threadStart = () => { ProcessMatrix(); };

                var thread = new Thread(threadStart)
                {
                    Name = "FastRouteMatrix Factory"
                };
                thread.Start();

                return thread;
            }

            // New stops are appended at the end, so only the last newStops slots form the range.
            // For example, 10 existing stops plus 3 new ones give Size 13, _firstRow 10 and
            // _lastRow 12.
            _firstRow = (uint)(Size - newStops);
            _lastRow = (uint)(Size - 1);

            if (!_keepInMemory && _matrixType != RouteMatrixType.FileMatrix)
            {
                // We need to recalculate all rows, since file matrices are read-only, 
                // and calculated rows will just be past the EOF.
                _firstRow = 0;
            }

            Repository repo = Repository.CurrentThreadRepository;

            ThreadStart ts = () =>
            {
                try
                {
                    Initialize(repo, _firstRow, _lastRow);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to create matrix asynchronously. {0}", ex.Message);
                }
            };

            var thread2 = new Thread(ts)
            {
                Name = "FastRouteMatrix Factory"
            };
            thread2.Start();

            return thread2;
        }

        /// <summary>
        /// Single-partition form of AddPartitionedStopsAsync: all stops go to partition 0, and the
        /// same rules apply for the no-new-stops case and for the row range.
        /// </summary>
        public Thread AddStopsAsync(RouteStop[] newStops, out int[] stopLocations)
        {
            _isAsync = true;
#pragma warning disable 0612
            int newStopsAdded = AddStopsToPartition(newStops, 0, out stopLocations);
#pragma warning restore 0612

            //No new stops have been added so the thread just needs to be wrapped around a process.
            if (newStopsAdded == 0)
            {
                ThreadStart threadStart = () => { ProcessMatrix(); };

                var thread = new Thread(threadStart)
                {
                    Name = "FastRouteMatrix Factory"
                };
                thread.Start();

                return thread;
            }

            _firstRow = (uint)(Size - newStopsAdded);
            _lastRow = (uint)(Size - 1);

            if (!_keepInMemory && _matrixType != RouteMatrixType.FileMatrix)
            {
                // We need to recalculate all rows, since file matrices are read-only, 
                // and calculated rows will just be past the EOF.
                _firstRow = 0;
            }

            Repository repo = Repository.CurrentThreadRepository;

            ThreadStart ts = () =>
            {
                try
                {
                    Initialize(repo, _firstRow, _lastRow);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to create matrix asynchronously. {0}", ex.Message);
                }
            };

            var thread2 = new Thread(ts)
            {
                Name = "FastRouteMatrix Factory"
            };
            thread2.Start();

            return thread2;
        }

        /// <summary>
        /// If the location is already present, stopLocation is its existing slot and the thread
        /// only finishes the run.
        /// </summary>
        public Thread AddStopAsync(RouteStop newStop, out int stopLocation)
        {
            int[] stopLocations;
            var thread = AddStopsAsync(new[] { newStop }, out stopLocations);
            stopLocation = stopLocations[0];
            return thread;
        }

        /// <summary>
        /// Registers stops without calculating anything. A known location keeps its slot if it is
        /// in the same partition; if it is in another partition, ArgumentException is thrown. A new
        /// location gets the next free slot. With 5 stops, adding [A, B, A], where A and B are new,
        /// returns slots [5, 6, 5] and a count of 2. Invalid or LatLon.Empty locations throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int AddStopsToPartition(ICollection<RouteStop> newStops,
            int partition,
            out int[] stopLocations)
        {
            int[] resolvedStops = new int[newStops.Count];

            // Works on copies and assigns _stops and _partitions only after the loop, so both
            // arrays are replaced together.
            List<RouteStop> stopList = new List<RouteStop>(_stops);
            List<int> partitionList = new List<int>(_partitions);
            int resultIndex = 0;
            int numAdded = 0;

            foreach (var stop in newStops)
            {
                if (!stop.Location.IsValid || stop.Location == LatLon.Empty)
                {
                    throw new ArgumentOutOfRangeException("RouteStop",
                        string.Format("Unable to add invalid or empty LatLon", stop.Location));
                }
                int existingIndex;
                // make sure we haven't already added this
                if (_locations.TryGetValue(stop.Location, out existingIndex))
                {
                    if (partitionList[existingIndex] != partition)
                    {
                        throw
                            new ArgumentException(string.Format(
                                "Stop at Location {0} in partition {1} is already allocated to partition {2}",
                                stop.Location, partition, _partitions[existingIndex]));
                    }
                    resolvedStops[resultIndex] = existingIndex;
                }
                else
                {
                    resolvedStops[resultIndex] = stopList.Count;
                    stopList.Add(stop);
                    partitionList.Add(partition);
                    // Recorded inside the loop so that a later duplicate in the same call finds
                    // this slot.
                    _locations.Add(stop.Location, stopList.Count - 1);
                    numAdded++;
                }
                resultIndex++;
            }

            _stops = stopList.ToArray();
            _partitions = partitionList.ToArray();
            stopLocations = resolvedStops;
            return numAdded;
        }

        /// <summary>
        /// Synchronous counterpart of AddPartitionedStopsAsync. It registers the stops, then blocks
        /// in Initialize on the calling thread, or only in ProcessMatrix when nothing was new. It
        /// returns the slot of each stop, grouped by partition. Exceptions from Initialize reach
        /// the caller.
        /// </summary>
        public int[][] AddPartitionedStops(RouteStop[][] partitionedStops)
        {
            int newStops = 0;
            int[][] returnedStopLocations = new int[partitionedStops.Length][];
            for (int partitionIndex = 0; partitionIndex < partitionedStops.Length; partitionIndex++)
            {
                returnedStopLocations[partitionIndex] = new int[partitionedStops[partitionIndex].Length];
#pragma warning disable 0612
                newStops += AddStopsToPartition(partitionedStops[partitionIndex], partitionIndex,
                    out returnedStopLocations[partitionIndex]);
#pragma warning restore 0612
            }

            //No new stops have been added so the matrix just needs to be processed.
            if (newStops == 0)
            {
                ProcessMatrix();
                return returnedStopLocations;
            }

            _firstRow = (uint)(Size - newStops);
            _lastRow = (uint)(Size - 1);

            if (!_keepInMemory && _matrixType != RouteMatrixType.FileMatrix)
            {
                // We need to recalculate all rows, since file matrices are read-only, 
                // and calculated rows will just be past the EOF.
                _firstRow = 0;
            }

            Initialize(Repository.CurrentThreadRepository, _firstRow, _lastRow);

            return returnedStopLocations;
        }

        /// <summary>
        /// Returns the slot of the single stop, placing it in partition 0 and recalculating
        /// synchronously when the location is new.
        /// </summary>
        public int AddStop(RouteStop newStop)
        {
            return AddStops(new[] { newStop })[0];
        }

        /// <summary>
        /// Wraps each location in a RouteStop; the outer array index becomes the partition number,
        /// and the resulting slots are discarded.
        /// </summary>
        public virtual void Add(LatLon[][] partitionedLocations)
        {
            var partitionedStops = ArrayUtils.ConvertAll(partitionedLocations, x =>
                ArrayUtils.ConvertAll(x, y =>
                    new RouteStop(y)));

#pragma warning disable 0612
            AddPartitionedStops(partitionedStops);
#pragma warning restore 0612
        }

        public int[] AddStops(RouteStop[] newStops)
        {
#pragma warning disable 0612
            var slot = AddPartitionedStops(new[] { newStops });
#pragma warning restore 0612
            return slot[0];
        }

        public void RecalculateFull()
        {
            Create();
        }

        public void RecalculateFullAsync()
        {
            CreateAsync();
        }

        /// <summary>
        /// Resolves the slot first, so it works in whichever modes GetSlot supports.
        /// </summary>
        public int GetPartition(LatLon location)
        {
            return GetPartition(GetSlot(location));
        }

        public int GetPartition(int slot)
        {
            return _partitions[slot];
        }

        /// <summary>
        /// In memory, the dictionary indexer throws KeyNotFoundException for an unknown location.
        /// In file mode it scans the file's locations; an absent one gives -1 from FindIndex, which
        /// the ushort cast turns into 65535. In any other mode it throws.
        /// </summary>
        public ushort GetSlot(LatLon location)
        {
            if (_keepInMemory)
            {
                return (ushort)_locations[location];
            }

            if (_matrixType == RouteMatrixType.FileMatrix)
            {
                FileMatrixLookup reader = FileMatrixLookup.Create(GetFileName(), string.Empty);

                LatLon[] locations = reader.Locations.ToArray();
                return (ushort)Array.FindIndex(locations, x => x == location);
            }

            throw new RouteMatrixOperationNotSupportedException(
                "There is no source to read Locations from. Please specify KeepInMemory = true or provide a valid matrix FileName");
        }

        /// <summary>
        /// Checks the in-memory map first, then the stored file when a file name is set, whatever
        /// the current matrix type.
        /// </summary>
        public bool Contains(LatLon location)
        {
            if (_locations.ContainsKey(location))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(_fileName))
            {
                FileMatrixLookup reader = FileMatrixLookup.Create(GetFileName(), string.Empty);
                return reader.Locations.Contains(location);
            }

            return false;
        }

        /// <summary>
        /// Reads the in-memory stop list, so it works without a file even when tables are not kept
        /// in memory.
        /// </summary>
        public LatLon GetLocation(ushort slot)
        {
            return _stops[slot].Location;
        }

        /// <summary>
        /// _rm is assigned only while a MultiThreadMatrix run is set up, and ProcessMatrix clears
        /// it, so there is a calculator to forward to only during a calculation.
        /// </summary>
        public void Cancel()
        {
            _rm.Cancel();
        }

        public void RequestReturn()
        {
            throw new NotImplementedException(string.Format("Early return is not implemented for {0}", GetType().Name));
        }

        public virtual float GetTime(LatLon from, LatLon to)
        {
            bool estimated;
            return GetTime(from, to, out estimated);
        }

        public virtual float GetTime(LatLon from, LatLon to, out bool estimated)
        {
            return GetTime(GetSlot(from), GetSlot(to), out estimated);
        }

        public virtual float GetTime(ushort from, ushort to)
        {
            bool estimated;
            return GetTime(from, to, out estimated);
        }

        /// <summary>
        /// Stored times are seconds; dividing by 60 gives minutes, so 5400 seconds returns 90.
        /// estimated is always false here.
        /// </summary>
        public virtual float GetTime(ushort from, ushort to, out bool estimated)
        {
            estimated = false;
            double[] fromRow = Times(from);
            double seconds = fromRow[to];
            return Convert.ToSingle(seconds / 60.0);
        }

        public virtual uint GetPenaltyCode(LatLon from, LatLon to)
        {
            return GetPenaltyCode(GetSlot(from), GetSlot(to));
        }

        /// <summary>
        /// Returns the raw code straight from the in-memory penalty row, which needs both the
        /// Penalty cost type and KeepInMemory.
        /// </summary>
        public virtual uint GetPenaltyCode(ushort from, ushort to)
        {
            uint[] fromRow = Penalties(from);
            uint result = fromRow[to];
            return result;
        }

        public virtual float GetPenaltyFactor(LatLon from, LatLon to, DateTime dt)
        {
            return GetPenaltyFactor(GetSlot(from), GetSlot(to), dt);
        }

        /// <summary>
        /// The transcoder turns the stored code and the given time into a factor. The field starts
        /// as a NoPenaltyTranscoder, and Initialize sets a new one when penalties are requested.
        /// </summary>
        public virtual float GetPenaltyFactor(ushort from, ushort to, DateTime dt)
        {
            uint penaltyCode = GetPenaltyCode(from, to);
            return _transcoder.GetPenaltyFactor(dt, penaltyCode);
        }

        public virtual uint GetDistance(LatLon from, LatLon to)
        {
            bool estimated;
            return GetDistance(from, to, out estimated);
        }

        public virtual uint GetDistance(LatLon from, LatLon to, out bool estimated)
        {
            return GetDistance(GetSlot(from), GetSlot(to), out estimated);
        }

        public virtual uint GetDistance(ushort from, ushort to)
        {
            bool estimated;
            return GetDistance(from, to, out estimated);
        }

        /// <summary>
        /// Convert.ToUInt32 rounds to the nearest integer and sends halves to the even neighbour,
        /// so 1234.5 becomes 1234 and 1235.5 becomes 1236. An empty cell converts to 4294967294.
        /// </summary>
        public virtual uint GetDistance(ushort from, ushort to, out bool estimated)
        {
            estimated = false;
            double[] fromRow = Distances(from);
            double meters = fromRow[to];
            return Convert.ToUInt32(meters);
        }

        public LatLon[] GetAllLocations()
        {
            return GetFlatOrderedLocations();
        }

        /// <summary>
        /// Returns the locations in slot order across all partitions.
        /// </summary>
        public LatLon[] GetFlatOrderedLocations()
        {
            return ArrayUtils.ConvertAll(_stops, stop => stop.Location);
        }

        /// <summary>
        /// Groups locations by partition and keeps slot order within each group. The result has one
        /// list per distinct partition number and is indexed by that number, so partitions must be
        /// numbered 0, 1, 2 and so on without gaps. For example, partitions [0, 1, 0] give [[slot
        /// 0, slot 2], [slot 1]].
        /// </summary>
        public LatLon[][] GetOrderedLocations()
        {
            var partitions = _partitions.Distinct().ToArray();
            List<LatLon>[] result = new List<LatLon>[partitions.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new List<LatLon>();
            }
            for (int i = 0; i < _partitions.Length; i++)
            {
                int partition = _partitions[i];
                result[partition].Add(_stops[i].Location);
            }
            return ArrayUtils.ConvertAll(result, x => x.ToArray());
        }

        /// <summary>
        /// Fraction of the current run done: rows done divided by _lastRow - _firstRow, so one row
        /// done in the range 10 to 12 gives 0.5. A Ready matrix reports 1.0, and so does a one-row
        /// range, whose difference is 0.
        /// </summary>
        public double AddStatusPercentage
        {
            get
            {
                if (MatrixState == RouteMatrixState.Ready)
                {
                    return 1.0;
                }

                int rowsToDo = (int)(_lastRow - _firstRow);
                if (rowsToDo < 1)
                {
                    return 1.0;
                }

                return (double)_rowsDone / rowsToDo;
            }
        }

        /// <summary>
        /// Each subscriber is started separately as a task, so a slow handler does not hold up the
        /// others or the thread holding _callbackLock; EndAsyncEvent reports its failure.
        /// </summary>
        protected void HandleInvocationListAsync<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            // The invocation list is taken once, so handlers added or removed during dispatch do
            // not change this round.
            Delegate[] arr = handler.GetInvocationList();
            foreach (EventHandler<T> h in arr)
            {
                var subscriber = h;
                System.Threading.Tasks.Task.Run(() => subscriber(this, args)).ContinueWith(EndAsyncEvent);
            }
        }

        /// <summary>
        /// ProcessRow and ProcessEmptyRow call this while holding _callbackLock, so synchronous
        /// handlers run inside the lock and must not wait on another thread that needs it.
        /// </summary>
        internal void OnRowCalculated(int slotNo, LatLon location, Cost[] costs)
        {
            // Copied to a local so the null check and the call use the same delegate even if a
            // subscriber leaves concurrently.
            var handler = RowCalculated;
            if (handler != null)
            {
                RowCalculatedEventArgs args = new RowCalculatedEventArgs(slotNo, location, costs);

                if (_isAsync)
                {
                    HandleInvocationListAsync(handler, args);
                }
                else
                {
                    handler(this, args);
                }
            }
        }

        /// <summary>
        /// ProcessMatrix raises this under _callbackLock with the final matrix type, including
        /// NoMatrix after a failed run.
        /// </summary>
        protected void OnMatrixCalculated(RouteMatrixType matrixType, IRouteMatrix matrix)
        {
            var handler = MatrixCalculated;
            if (handler != null)
            {
                MatrixEventArgs args =
#pragma warning disable 0612
                    new MatrixEventArgs(matrix, matrixType);
#pragma warning restore 0612

                if (_isAsync)
                {
                    HandleInvocationListAsync(handler, args);
                }
                else
                {
                    handler(this, args);
                }
            }
        }

        /// <summary>
        /// Initialize raises this before each fallback attempt, so subscribers can receive it once
        /// for every type tried in one run.
        /// </summary>
        protected void OnMatrixCalculating(RouteMatrixType matrixType)
        {
            var handler = MatrixCalculating;
            if (handler != null)
            {
                MatrixEventArgs args =
#pragma warning disable 0612
                    new MatrixEventArgs(null, matrixType);
#pragma warning restore 0612

                if (_isAsync)
                {
                    HandleInvocationListAsync(handler, args);
                }
                else
                {
                    handler(this, args);
                }
            }
        }

        /// <summary>
        /// Distances above MaxDistance are replaced by it; with the infinite default nothing
        /// changes. This also caps the empty markers: MaxDistance 100000 turns EmptyDistance cells
        /// into 100000.
        /// </summary>
        protected double ClampDistanceIfNecessary(double gbDistance)
        {
            return Math.Min(gbDistance, Convert.ToDouble(_maxDistance));
        }

        /// <summary>
        /// MaxTime is in minutes and rows are in seconds, so the cap is _maxTime * 60; MaxTime 30
        /// caps cells at 1800.
        /// </summary>
        protected double ClampTimeIfNecessary(double gbTime)
        {
            return Math.Min(gbTime, Convert.ToDouble(_maxTime * 60));
        }

        private static void EndAsyncEvent(System.Threading.Tasks.Task result)
        {
            try
            {
                // Wait rethrows any exception the handler raised; it is logged and thrown again.
                result.Wait();
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to end asynchronous event invoke. {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Derives a cache file name from the latitude and longitude of every stop in slot order.
        /// The same stops in the same order map to the same file, while any reordering gives
        /// another name. The name has no directory, so it resolves against the process's current
        /// directory.
        /// </summary>
        private static string GetPersistableMatrixFilename(IEnumerable<RouteStop> initialStops)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter wrtr = new BinaryWriter(ms))
                {
                    foreach (RouteStop stop in initialStops)
                    {
                        wrtr.Write(stop.Location.Lat);
                        wrtr.Write(stop.Location.Lon);
                    }

                    string filename = StringUtil.GetHashString(ms.ToArray());
                    filename += ".matrix";
                    return filename;
                }
            }
        }

        private static void InitRow<T>(T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        /// <summary>
        /// Produces the row for a stop whose location is invalid. Every cell is an empty marker
        /// after clamping. The row is then stored or streamed like a calculated one, counted in
        /// _rowsDone, and announced through RowCalculated. This stop's cells in other rows are not
        /// touched.
        /// </summary>
        private void ProcessEmptyRow(int matrixSlot, LatLon matrixLocation)
        {
            lock (_callbackLock)
            {
                double[] distances = new double[Size];
                double[] times = new double[Size];
                uint[] penalties = new uint[Size];

                InitRow(distances, EmptyDistance);
                InitRow(times, EmptyTime);
                InitRow(penalties, EmptyPenalty);

                for (int i = 0; i < distances.Length; i++)
                {
                    distances[i] = ClampDistanceIfNecessary(distances[i]);
                }
                for (int i = 0; i < times.Length; i++)
                {
                    times[i] = ClampTimeIfNecessary(times[i]);
                }

                if (_keepInMemory)
                {
                    if (_costTypes.Contains(CostType.Time))
                    {
                        _times[matrixSlot] = times;
                    }

                    if (_costTypes.Contains(CostType.Distance))
                    {
                        _distances[matrixSlot] = distances;
                    }

                    if (_costTypes.Contains(CostType.Penalty))
                    {
                        _penalties[matrixSlot] = penalties;
                    }
                }

                // Rows are streamed to the temporary file only when memory storage is off and the
                // current type is not FileMatrix, that is, during a calculation rather than a file
                // load.
                if (!_keepInMemory && !string.IsNullOrEmpty(_fileName) &&
                    _matrixType != RouteMatrixType.FileMatrix)
                {
                    _fileMatrix.AppendRow(matrixLocation, (ushort)matrixSlot, distances, times);
                }

                _rowsDone++;

                // Built for all Size columns from the final arrays, so subscribers see exactly the
                // values that were stored.
                Cost[] costSet = new Cost[Size];
                for (int i = 0; i < Size; i++)
                {
                    costSet[i] = new Cost(_costTypes.ToArray(), distances[i], times[i], 0, penalties[i], _transcoder);
                }

                OnRowCalculated(matrixSlot, matrixLocation, costSet);
            }
        }

        /// <summary>
        /// Callback for each row that the calculator or a file load produces. args.SlotNo indexes
        /// the partition's stop list, and args.Costs follows that list; _offsets converts both to
        /// global slots. The row is merged with the previous result, clamped, stored in memory or
        /// appended to the temporary file, and reported through RowCalculated.
        /// </summary>
        private void ProcessRow(object sender, RowCalculatedEventArgs args)
        {
            lock (_callbackLock)
            {
                int matrixSlot = _offsets[args.SlotNo];
                LatLon matrixLocation = args.Location;
                var distances = new double[Size];
                var times = new double[Size];
                var penalties = new uint[Size];

                InitRow(distances, EmptyDistance);
                InitRow(times, EmptyTime);
                InitRow(penalties, EmptyPenalty);

                // The old row is the starting point when this row lies outside the recalculated
                // range. It is also used when this partition does not cover all slots, because
                // columns outside the partition must keep their values.
                bool copyOldRow = matrixSlot < _firstRow || matrixSlot > _lastRow;
                copyOldRow |= Size != _offsets.Count;

                if (copyOldRow)
                {
                    if (_keepInMemory)
                    {
                        if (_costTypes.Contains(CostType.Time) && _times[matrixSlot] != null)
                        {
                            // Copies Size elements: 8 bytes per double, and 4 per uint for
                            // penalties.
                            Buffer.BlockCopy(_times[matrixSlot], 0, times, 0, Size * 8);
                        }

                        if (_costTypes.Contains(CostType.Distance) && _distances[matrixSlot] != null)
                        {
                            Buffer.BlockCopy(_distances[matrixSlot], 0, distances, 0, Size*8);
                        }

                        if (_costTypes.Contains(CostType.Penalty) && _penalties[matrixSlot] != null)
                        {
                            Buffer.BlockCopy(_penalties[matrixSlot], 0, penalties, 0, Size * 4);
                        }
                    }
                    else if (!string.IsNullOrEmpty(_fileName))
                    {
                        // In streaming mode the old values come from the saved matrix file; if it
                        // cannot be opened, the old cells stay as empty markers.
                        FileMatrixLookup reader = null;

                        try
                        {
                            reader = FileMatrixLookup.Create(GetFileName(), string.Empty);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Unable to open file matrix during ProcessRow. {0}", ex.Message);
                        }

                        for (int col = 0; col < Size; col++)
                        {
                            // skip for recalc rows and recalc columns
                            if (matrixSlot < _firstRow || matrixSlot > _lastRow)
                            {
                                // Only cells whose row and column are both outside the range are
                                // read from the file; the loop below fills the other cells from
                                // args.
                                if (col < _firstRow || col > _lastRow)
                                {
                                    if (reader != null)
                                    {
                                        try
                                        {
                                            TimeAndDistance? value =
                                                reader.GetTimeAndDistance(matrixLocation, Stops[col].Location);

                                            times[col] = value.Value.Time.TotalSeconds;
                                            distances[col] = value.Value.Distance;
                                            // The file holds only time and distance, so penalties
                                            // read this way stay empty.
                                            penalties[col] = EmptyPenalty;
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Error("Unable to read file matrix during ProcessRow. {0}", ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // A new value is taken when its row or its column lies in the range. With old
                // slots 0 to 9 and new slots 10 to 12, row 3 keeps its old cells 0 to 9 and takes
                // new cells 10 to 12, while row 11 takes every cell this partition calculated.
                for (int i = 0; i < _offsets.Count; i++)
                {
                    if (matrixSlot >= _firstRow && matrixSlot <= _lastRow ||
                        _offsets[i] >= _firstRow && _offsets[i] <= _lastRow)
                    {
                        if (_costTypes.Contains(CostType.Distance))
                        {
                            distances[_offsets[i]] = args.Costs[i].DistanceMeters;
                        }

                        if (_costTypes.Contains(CostType.Time))
                        {
                            times[_offsets[i]] = args.Costs[i].TimeSeconds;
                        }

                        if (_costTypes.Contains(CostType.Penalty))
                        {
                            penalties[_offsets[i]] = args.Costs[i].RawPenalty;
                        }
                    }
                }

                // Clamping runs after the merge, so copied old values are capped too.
                if (_costTypes.Contains(CostType.Distance))
                {
                    for (int i = 0; i < distances.Length; i++)
                    {
                        distances[i] = ClampDistanceIfNecessary(distances[i]);
                    }
                }

                if (_costTypes.Contains(CostType.Time))
                {
                    for (int i = 0; i < times.Length; i++)
                    {
                        times[i] = ClampTimeIfNecessary(times[i]);
                    }
                }

                // Replaces the stored row with the new array rather than writing into the old one.
                if (_keepInMemory)
                {
                    if (_costTypes.Contains(CostType.Time))
                    {
                        _times[matrixSlot] = times;
                    }
                    if (_costTypes.Contains(CostType.Distance))
                    {
                        _distances[matrixSlot] = distances;
                    }
                    if (_costTypes.Contains(CostType.Penalty))
                    {
                        _penalties[matrixSlot] = penalties;
                    }
                }
                if (!_keepInMemory && !string.IsNullOrEmpty(_fileName) &&
                    _matrixType != RouteMatrixType.FileMatrix)
                {
                    _fileMatrix.AppendRow(matrixLocation, (ushort)matrixSlot, distances, times);
                }

                // Each callback adds one for AddStatusPercentage, whatever the row's position
                // relative to the range.
                _rowsDone++;

                Cost[] costSet = new Cost[Size];
                for (int i = 0; i < Size; i++)
                {
                    costSet[i] = new Cost(_costTypes.ToArray(), distances[i], times[i], 0, penalties[i], _transcoder);
                }

                OnRowCalculated(matrixSlot, matrixLocation, costSet);
            }
        }

        private void InitTranscoder()
        {
            _transcoder = new NoPenaltyTranscoder();
        }

        /// <summary>
        /// Finishes a run. If rows were calculated and a file name is set, the result is saved:
        /// written from memory, or the temporary streaming file is copied over the target. Success
        /// switches the type to FileMatrix, so later non-memory reads and partial updates go
        /// through that file and CheckState blocks the guarded setters. A failed save deletes the
        /// target.
        /// </summary>
        private void ProcessMatrix()
        {
            lock (_callbackLock)
            {
                // The calculator is dropped first, so Cancel has nothing to forward to once the
                // run ends.
                _rm = null;

                if (!string.IsNullOrEmpty(_fileName) && _matrixType != RouteMatrixType.FileMatrix
                    && _matrixType != RouteMatrixType.NoMatrix)
                {
                    try
                    {
                        if (_keepInMemory)
                        {
                            SaveRouteMatrix();
                        }
                        else
                        {
                            CopyTemporaryFile();
                        }
                        _matrixType = RouteMatrixType.FileMatrix;
                    }
                    catch (Exception)
                    {
                        TryDeleteRouteMatrix();
                    }
                }

                // The temporary file is removed whether or not the copy succeeded, and its
                // reference is cleared so the next run creates a fresh one.
                if (!_keepInMemory && !string.IsNullOrEmpty(_fileName) && _fileMatrix != null)
                {
                    DeleteTemporaryFile();
                }

                OnMatrixCalculated(_matrixType, this);
            }
        }

        /// <summary>
        /// Overwrites any existing file at the target path.
        /// </summary>
        private void CopyTemporaryFile()
        {
            File.Copy(_fileMatrix.FileName, GetFileName(), true);
        }

        private void SaveRouteMatrix()
        {
            FileMatrix fileMatrix = FileMatrix.Create(GetFileName(), Size, 5);
            fileMatrix.SaveRouteMatrix(this);
        }

        /// <summary>
        /// Also used when a save or load fails; an error while deleting is logged, not thrown.
        /// </summary>
        private void TryDeleteRouteMatrix()
        {
            try
            {
                if (!string.IsNullOrEmpty(_fileName))
                {
                    Logger.Error("Deleting corrupt file {0}.", GetFileName());
                    File.Delete(GetFileName());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to delete corrupt file {0}. {1}", GetFileName(), ex.Message);
            }
        }

        /// <summary>
        /// Loads a saved matrix whose stops include every current stop. On success the file's stop
        /// list and slot map replace the current ones, all slots sit in partition 0, and every
        /// stored row is replayed through ProcessRow over the range 0 to offset - 1. allStops
        /// returns the file's stops so the caller can register them after a failure; it is empty if
        /// opening threw.
        /// </summary>
        private bool TryLoadRouteMatrixFromFile(out RouteStop[] allStops)
        {
            try
            {
                RouteStop[] stops = new RouteStop[0];
                int offset;
                Dictionary<LatLon, int> loc = new Dictionary<LatLon, int>();
                var fileMatrix = FileMatrix.CreateFromFile(GetFileName(), out offset, ref loc, ref stops);
                allStops = stops;
                if (fileMatrix == null)
                {
                    return false;
                }

                // make sure the stops in the file is a proper sub set of the current list of stops.
                var containsAll = ArrayUtils.FindAll(_stops, stop => !stops.Contains(stop));
                // A current stop that is missing from the file means the file cannot supply every
                // cell, so the load stops here and nothing is changed.
                if (containsAll.Length > 0)
                {
                    return false;
                }

                // back up the local data
                var backupPartitions = _partitions;
                var backupStops = _stops;
                var backupLocations = _locations;

                // State is replaced before the replay because ProcessRow indexes rows through
                // _stops, Size and _offsets.
                _locations = loc;
                _stops = stops;
                _firstRow = 0;
                _lastRow = (uint)(offset - 1);

                _partitions = new int[Size];
                // With every slot in partition 0, this is the list [0, 1, ..., Size - 1], so slot
                // numbers from the file map straight to matrix slots.
                _offsets = GetPartitionedSlots()[0];
                // In memory mode this sizes the tables to the file's offset; otherwise it returns
                // at once.
                EnsureCapacity(offset);

                FastRouteMatrixSettings settings;
                bool success = fileMatrix.TryLoadRouteMatrix(ProcessRow, out settings);
                // restore the local data if we fail the load
                if (!success)
                {
                    _partitions = backupPartitions;
                    _locations = backupLocations;
                    _stops = backupStops;
                }

                _offsets = null;
                // Adopts the file's residential-street setting as the vehicle type.
                ExtraSettings = settings;
                return success;
            }
            catch (Exception)
            {
                allStops = new RouteStop[0];
                return false;
            }
        }

        /// <summary>
        /// Rebuilds a square size by size table filled with emptyValue and copies the overlapping
        /// top-left block of the old table. Growing from 10 by 10 to 13 keeps cells [0..9][0..9]
        /// and leaves the new rows and columns empty; shrinking cuts both rows and columns. Every
        /// row is newly allocated.
        /// </summary>
        private void ResizeCostArray<T>(int size, ref T[][] costArray, T emptyValue)
        {
            T[][] oldThing = (T[][])costArray.Clone();
            costArray = new T[size][];
            // toCopy is based on the old row count, which also serves as the column limit, so the
            // old table is expected to be square.
            int toCopy = oldThing.Length < size ? oldThing.Length : size;
            for (int index = 0; index < size; index++)
            {
                costArray[index] = new T[size];
                InitRow(costArray[index], emptyValue);

                if (index < oldThing.Length && oldThing[index] != null)
                {
                    for (int i = 0; i < toCopy; i++)
                    {
                        costArray[index][i] = oldThing[index][i];
                    }
                }
            }
        }

        /// <summary>
        /// Only memory mode keeps tables. Requested cost types are resized with their own empty
        /// marker, and the others are reset to zero-length tables; the readers and writers here
        /// check _costTypes before touching a table.
        /// </summary>
        private void EnsureCapacity(int size)
        {
            if (!_keepInMemory)
            {
                return;
            }

            if (_costTypes.Contains(CostType.Distance))
            {
                ResizeCostArray(size, ref _distances, EmptyDistance);
            }
            else
            {
                _distances = new double[0][];
            }

            if (_costTypes.Contains(CostType.Time))
            {
                ResizeCostArray(size, ref _times, EmptyTime);
            }
            else
            {
                _times = new double[0][];
            }

            if (_costTypes.Contains(CostType.Penalty))
            {
                ResizeCostArray(size, ref _penalties, EmptyPenalty);
            }
            else
            {
                _penalties = new uint[0][];
            }
        }

        private void DeleteTemporaryFile()
        {
            File.Delete(_fileMatrix.FileName);
            _fileMatrix = null;
        }

        /// <summary>
        /// Combines the directory with a name that already carries the ".gb" suffix.
        /// </summary>
        private string GetFileName()
        {
            return System.IO.Path.Combine(_path, _fileName);
        }

        /// <summary>
        /// Runs only in streaming mode with a file name, and only when no temporary file is open.
        /// The name starts with a new GUID, so runs sharing one FileName get distinct files:
        /// "depot.gb" becomes a GUID followed by "depot.gb.tmp" inside Path. Header space,
        /// including the vehicle spec, is reserved before any row is appended.
        /// </summary>
        private void CreateTemporaryHeader()
        {
            if (!string.IsNullOrEmpty(_fileName) && _fileMatrix == null && !_keepInMemory)
            {
                string noGuid = Guid.NewGuid().ToString();
                var temporaryFileName = System.IO.Path.Combine(_path, noGuid + _fileName + ".tmp");

                _fileMatrix = FileMatrix.Create(temporaryFileName, Size, 5);

                _fileMatrix.ReserveMatrixHeader(_vehicleSpec);
            }
        }

        /// <summary>
        /// Same grouping as GetOrderedLocations but returns slot numbers, and needs the same
        /// partition numbering that starts at 0 and has no gaps.
        /// </summary>
        private List<int>[] GetPartitionedSlots()
        {
            var partitions = _partitions.Distinct().ToArray();
            List<int>[] result = new List<int>[partitions.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new List<int>();
            }
            for (int i = 0; i < _partitions.Length; i++)
            {
                int partition = _partitions[i];
                result[partition].Add(i);
            }

            return result;
        }

        /// <summary>
        /// Reads the whole saved file with a callback that discards every row, only to see whether
        /// it loads; any exception, including one caused by CreateFromFile returning null, yields
        /// false.
        /// </summary>
        private bool IsValidFileMatrix()
        {
            try
            {
                int offset;
                RouteStop[] stops = new RouteStop[0];
                Dictionary<LatLon, int> loc = new Dictionary<LatLon, int>();
                FastRouteMatrixSettings settings;
                FileMatrix fileMatrix = FileMatrix.CreateFromFile(GetFileName(), out offset, ref loc, ref stops);
                return fileMatrix.TryLoadRouteMatrix((x, y) => { }, out settings);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the calculator once per partition. For each partition it lists the valid stops and
        /// records their global slots in _offsets for ProcessRow. It writes empty rows for invalid
        /// stops at once. It then passes the local index range that covers global rows firstRow to
        /// lastRow.
        /// </summary>
        private void RequestCalculation(uint firstRow, uint lastRow)
        {
            if (!_keepInMemory && !string.IsNullOrEmpty(_fileName))
            {
                // A partial update in streaming mode depends on the saved file for its untouched
                // cells, so an unreadable file widens the run to every row and the file is
                // deleted.
                if (firstRow != 0 || (int)lastRow != Size - 1)
                {
                    if (!IsValidFileMatrix())
                    {
                        firstRow = _firstRow = 0;
                        lastRow = _lastRow = (uint)Size - 1;
                        Logger.Error("Unable to read RouteMatrix file.");
                        TryDeleteRouteMatrix();
                    }
                }
            }

            var partitions = GetPartitionedSlots();

            for (uint i = 0; i < partitions.Length; i++)
            {
                var stopIndices = partitions[i];
                _offsets = new List<int>();
                List<RouteStop> partitionStops = new List<RouteStop>();
                int firstStop = -1;
                int lastStop = -1;
                for (int j = 0; j < stopIndices.Count; j++)
                {
                    RouteStop stop = _stops[stopIndices[j]];
                    // some downstream code assumes there are no invalid slots. So 
                    // make sure not to pass a stop to a calculator which is invalid.
                    if (stop.Location.IsValid)
                        {
                            partitionStops.Add(stop);
                            _offsets.Add(stopIndices[j]);
                        }
                        else
                        {
                            ProcessEmptyRow(stopIndices[j], stop.Location);
                        }
                    
          
                    // firstStop is the local index of the first stop whose slot is at least
                    // firstRow, and lastStop that of the last stop whose slot is at most lastRow.
                    // For slots [0, 1, 2, 3] and rows 2 to 3 they are 2 and 3. For slots [4, 7]
                    // and rows 10 to 12, firstStop stays -1 and the partition is skipped.
                    if (firstStop == -1 && firstRow <= stopIndices[j])
                    {
                        firstStop = _offsets.Count - 1;
                    }
                    if (lastRow >= stopIndices[j])
                    {
                        lastStop = _offsets.Count - 1;
                    }
                }
                if (firstStop != -1 && lastStop != -1)
                {
                    var partitionStopsArray = partitionStops.ToArray();
                    _rm.Calculate(partitionStopsArray, (uint)firstStop, (uint)lastStop, i);
                }
            }

            _offsets = null;
        }

        /// <summary>
        /// Runs one calculation for rows firstRow to lastRow. It marks the matrix Busy, sizes the
        /// memory tables, then tries each type in _fallbackOrder; the first attempt that finishes
        /// sets Ready, calls ProcessMatrix and returns. Each failure is logged and its message
        /// stored under the type's name. If every type fails, the type becomes NoMatrix,
        /// ProcessMatrix still raises MatrixCalculated, and the collected exception is thrown.
        /// </summary>
        private void Initialize(Repository repository,
            uint firstRow, uint lastRow)
        {
            if (_matrixState == RouteMatrixState.Busy)
            {
                throw new FastRouteMatrixIsBusyException();
            }

            _matrixState = RouteMatrixState.Busy;

            try
            {
                if (_keepInMemory)
                {
                    EnsureCapacity(Size);
                }
            }
            catch (Exception)
            {
                // Setting NoMatrix and Ready before ProcessMatrix makes it skip saving and report
                // a failed run to MatrixCalculated subscribers.
                _matrixType = RouteMatrixType.NoMatrix;
                _matrixState = RouteMatrixState.Ready;
                ProcessMatrix();
                throw;
            }

            // Without an explicit strategy, the fastest route is used.
            var strategy = _strategy ?? new RoutingStrategyFastest();
            // Routing on this thread uses the repository captured by the caller, which matters
            // when this runs on a worker thread.
            Repository.CurrentThreadRepository = repository;

            if (_costTypes.Contains(CostType.Penalty))
            {
                InitTranscoder();
            }

            RouteMatrixOperationNotSupportedException exception =
                new RouteMatrixOperationNotSupportedException("Error while initializing FastRouteMatrix.");

            // The RouteMatrix was not created with all methods, try the next one
            foreach (RouteMatrixType routeMatrixType in _fallbackOrder)
            {
                try
                {
                    // Set before the attempt, so ProcessRow, ProcessEmptyRow and ProcessMatrix see
                    // the type being tried; for MultiThreadMatrix this enables streaming rows into
                    // the temporary file.
                    _matrixType = routeMatrixType;
                    VehicleSpec vehicleSpec = _vehicleSpec;
                    // Progress restarts for each attempt.
                    _rowsDone = 0;

                    lock (_callbackLock)
                    {
                        OnMatrixCalculating(routeMatrixType);
                    }

					Logger.Info("Creating {0}...", routeMatrixType.ToString());

                    switch (routeMatrixType)
                    {
                        case RouteMatrixType.FileMatrix:
                            // A file matrix is only tried for a full run with a file name. This
                            // continue applies to the enclosing foreach, so it moves to the next
                            // type without raising completion.
                            if (String.IsNullOrEmpty(_fileName) || firstRow != 0 || (int)lastRow != Size - 1)
                            {
                                continue;
                            }

                            RouteStop[] stops;

                            // On failure the file is deleted and its stops are registered in
                            // partition 0. The run is then widened to every row, and the
                            // InvalidOperationException sends control to the next fallback type.
                            if (!TryLoadRouteMatrixFromFile(out stops))
                            {
                                TryDeleteRouteMatrix();

#pragma warning disable 0612
                                int[] stopsLocal;
                                AddStopsToPartition(stops, 0, out stopsLocal);
#pragma warning restore 0612

                                firstRow = _firstRow = 0;
                                lastRow = _lastRow = (uint)(Size - 1);
                                throw new InvalidOperationException("Unable to read FileRouteMatrix");
                            }
                            break;
                        case RouteMatrixType.ContractionHierarchyMatrix:
                            {
                                string errorMessage = "ContractionHierarchyMatrix is no longer supported, please use the server directly.";
                                throw new RouteMatrixOperationNotSupportedException(errorMessage);
                            }
                       case RouteMatrixType.MultiThreadMatrix:
                            // Persisting writes the in-memory tables, so it needs KeepInMemory.
                            if (_persist && !_keepInMemory)
                            {
                                throw new
                                    RouteMatrixOperationNotSupportedException(
                                    "KeepInMemory property must be set to true in order to create persistent matrix");
                            }
                            int numThreads = _numThreads < 1 ? Environment.ProcessorCount : _numThreads;
                            // The cache name depends only on stop locations and their order, not
                            // on vehicle, strategy or cost settings.
                            string matrixFilename = GetPersistableMatrixFilename(_stops);
                            // A readable cache replaces the calculation entirely; its tables and
                            // slot map are used as read.
                            if (_persist && TryLoadPersistableMatrixFromFile(matrixFilename))
                            {
                                break;
                            }

                            CreateTemporaryHeader();

                            // ProcessRow is the row callback, so every calculated row passes
                            // through the merging logic above.
                            _rm = new MultiThreadMatrixCalculator(strategy, vehicleSpec, _obeyConstraints,
                                _currentTime, (uint)numThreads, _maxCost, _maxStops, _locationsToCalculate,
                                _symmetryThreshold, ProcessRow, _journalFileName, _addingRebuildThreshold);

                            RequestCalculation(firstRow, lastRow);

                            // The cache stores the cost types, the slot map, and the time and
                            // distance tables.
                            if (_persist)
                            {
                                TryWritePersistableMatrixToFile(matrixFilename);
                            }
                            break;
                        // Any other type in the fallback order is reported as unsupported, and the
                        // loop moves on.
                        default:
                            _matrixType = RouteMatrixType.NoMatrix;
                            _matrixState = RouteMatrixState.Ready;
                            throw new RouteMatrixOperationNotSupportedException(
                                "There is no matrix that supports specified parameters");
                    }

                    // Ready is set before ProcessMatrix so that MatrixCalculated subscribers find
                    // the matrix Ready.
                    _matrixState = RouteMatrixState.Ready;
                    ProcessMatrix();
                }
                catch (RouteMatrixOperationNotSupportedException ex)
                {
                    // Some fallbacks are unable to run in certain environments
                    Logger.Info("Unable to create {0}. Operation not supported. {1}", routeMatrixType.ToString(), ex.Message);
                    // The message is kept under the type name, so the final exception records why
                    // each type failed.
                    exception.Data[routeMatrixType.ToString()] = ex.Message;
                    continue;
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Warn("Unable to create {0}. Invalid operation. {1}", routeMatrixType.ToString(), ex.Message);
                    exception.Data[routeMatrixType.ToString()] = ex.Message;
                    continue;
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to create {0}. Error. {1}", routeMatrixType.ToString(), ex.Message);
                    exception.Data[routeMatrixType.ToString()] = ex.Message;
                    continue;
                }
                // Reached only after a successful attempt, because every catch above continues the
                // loop.
                return;
            }

            _matrixType = RouteMatrixType.NoMatrix;
            _matrixState = RouteMatrixState.Ready;
            ProcessMatrix();
            throw exception;
        }

        /// <summary>
        /// Guarded setters work only while the type is NoMatrix. Once a run leaves another type,
        /// such as FileMatrix after a save or MultiThreadMatrix after an unsaved calculation, they
        /// throw until Create resets the type.
        /// </summary>
        private void CheckState(string propertyName)
        {
            if (_matrixType != RouteMatrixType.NoMatrix)
            {
                throw new InvalidOperationException("Unable to modify " + propertyName + " property after initialization");
            }
        }

        /// <summary>
        /// Layout: the version byte; the cost-type count and each type's header flag as Int32; the
        /// location count, then latitude, longitude and slot for each entry; then the time table
        /// and the distance table when those types are present. TryLoadPersistableMatrixFromFile
        /// reads the same order. Penalties are not written.
        /// </summary>
        private void TryWritePersistableMatrixToFile(string filename)
        {
            using (FileStream file = File.Create(filename))
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                writer.Write((byte)_persistenceVersionNum);

                writer.Write(_costTypes.Count);
                foreach (CostType costType in _costTypes)
                {
                    writer.Write((int)costType.HeaderFlag);
                }

                writer.Write(_locations.Count);
                foreach (KeyValuePair<LatLon, int> entry in _locations)
                {
                    writer.Write(entry.Key.Lat);
                    writer.Write(entry.Key.Lon);
                    writer.Write(entry.Value);
                }

                if (_costTypes.Contains(CostType.Time))
                {
                    WriteCostArray(writer, _times);
                }
                if (_costTypes.Contains(CostType.Distance))
                {
                    WriteCostArray(writer, _distances);
                }
            }
        }

        /// <summary>
        /// Returns false for a missing file, a different version byte or any read error. On success
        /// it replaces _costTypes, _locations and the time and distance tables, and leaves _stops
        /// and _partitions as they were.
        /// </summary>
        private bool TryLoadPersistableMatrixFromFile(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    using (FileStream file = File.OpenRead(filename))
                    using (BinaryReader reader = new BinaryReader(file))
                    {
                        int version = reader.ReadByte();
                        if (version != _persistenceVersionNum)
                        {
                            return false;
                        }

                        int costTypeCount = reader.ReadInt32();
                        List<CostType> costTypes = new List<CostType>();
                        for (int i = 0; i < costTypeCount; i++)
                        {
                            // Each flag was written as an Int32 and is narrowed back to a char for
                            // CostType.FromFlags.
                            costTypes.Add(CostType.FromFlags(new[] { (char)reader.ReadInt32() })[0]);
                        }
                        _costTypes = costTypes;

                        int locationCount = reader.ReadInt32();
                        Dictionary<LatLon, int> locations = new Dictionary<LatLon, int>();
                        for (int i = 0; i < locationCount; i++)
                        {
                            double lat = reader.ReadDouble();
                            double lon = reader.ReadDouble();
                            locations[new LatLon(lat, lon)] = reader.ReadInt32();
                        }
                        _locations = locations;

                        if (_costTypes.Contains(CostType.Time))
                        {
                            _times = ReadCostArray(reader);
                        }
                        if (_costTypes.Contains(CostType.Distance))
                        {
                            _distances = ReadCostArray(reader);
                        }
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes the row count first, then each row's length and values; a null row is written as
        /// length -1 so ReadCostArray can restore it as null.
        /// </summary>
        private static void WriteCostArray(BinaryWriter writer, double[][] costs)
        {
            writer.Write(costs.Length);
            foreach (double[] row in costs)
            {
                if (row == null)
                {
                    writer.Write(-1);
                    continue;
                }

                writer.Write(row.Length);
                foreach (double value in row)
                {
                    writer.Write(value);
                }
            }
        }

        private static double[][] ReadCostArray(BinaryReader reader)
        {
            double[][] costs = new double[reader.ReadInt32()][];
            for (int row = 0; row < costs.Length; row++)
            {
                int length = reader.ReadInt32();
                if (length < 0)
                {
                    // A negative length marks a row that was written as null; that row stays null
                    // here.
                    continue;
                }

                costs[row] = new double[length];
                for (int col = 0; col < length; col++)
                {
                    costs[row][col] = reader.ReadDouble();
                }
            }
            return costs;
        }

        #region IRouteMatrixAPI members

        public object Context { get; set; }

        /// <summary>
        /// Empty body; calculation starts through Create, CreateAsync or the Add methods, which
        /// call the private overload.
        /// </summary>
        public void Initialize()
        {
        }

        public Guid? MatrixIdentifier { get; set; }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; a second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
        }
        #endregion

        /// <summary>
        /// Reads and writes through Strategy, so a strategy must be assigned first; the setter
        /// copies the keys into a new set.
        /// </summary>
        [Obsolete("Please set the CustomRoutingAccessKeys on the RoutingStrategy instead.")]
        public string[] CustomRoutingAccessKeys
        {
            get
            {
                return Strategy.CustomRoutingAccessKeys.ToArray();
            }
            set
            {
                Strategy.CustomRoutingAccessKeys = new Set<string>(value);
            }
        }

        #endregion
    }
}
