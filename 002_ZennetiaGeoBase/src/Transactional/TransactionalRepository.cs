/*
 * Wraps a native transactional repository backed by an SQLite database, loading its user tables
 * (prefix gbtx_) and indexes at construction and answering spatial queries that native code sends
 * back. The constructor opens the native handle, builds a DBConnection from it, fills the table
 * and index dictionaries from sqlite_master, and registers two managed callbacks. Native code then
 * calls QueryRectangleInterop or QueryNearestInterop, and both run through PerformQuery.
 * PerformQuery finds the table's geometry column and R-tree index, runs a search strategy, and
 * returns converted features through TableQuery.SetResults. Writes happen between BeginTransaction
 * and EndTransaction or AbortTransaction, which admit one transaction at a time across threads,
 * and a commit with changes raises user_version by one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;

using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Transactional
{
    /// <summary>Wraps a Transactional Repository providing CRUD capability.</summary>
    public class TransactionalRepository : LocalRepository, IDisposable
    {
        /// <summary>
        /// Accepted names contain only lowercase ASCII letters, digits and underscores.
        /// ValidateName lowercases first, so "Roads" passes as "roads", while "my-roads" or an
        /// empty name fails.
        /// </summary>
        internal static Regex NameCheck = new Regex("^[a-z0-9_]+$", RegexOptions.Compiled);
        /// <summary>
        /// Search strategy handed to PerformQuery: given the resolved table, its R-tree index and
        /// the geometry column name, it produces the candidate records.
        /// </summary>
        delegate IEnumerable<Record> QueryDelegate(TableQuery tableQuery, Table table, Index index, String geomColumn);
        /// <summary>
        /// Both callback delegates live in fields for the repository's lifetime, so the function
        /// pointers registered with native code stay valid.
        /// </summary>
        private QueryRectangleDelegate _rectangleQuery;
        private QueryNearestDelegate _nearestQuery;
        /// <summary>
        /// Maps index name to Index. It is filled from sqlite_master in the constructor and
        /// extended by AddIndex.
        /// </summary>
        private Dictionary<String, Index> _indexes;

        internal DBConnection DB { get { return _conn; } }
        private DBConnection _conn;
        /// <summary>
        /// Total-changes count taken right after BEGIN; EndTransaction compares it with the count
        /// at commit time to decide whether to bump the version.
        /// </summary>
        private int _beforeTransTotalChanges;
        private bool _isDisposed = false;

        /// <summary>
        /// Construct instance of TransactionalRepository
        /// </summary>
        /// <param name="path">Path to TransactionalRepository</param>
        public TransactionalRepository(String path) : this(path, FileAccess.ReadWrite) {}

        /// <summary>
        /// Construct instance of TransactionalRepository
        /// </summary>
        /// <param name="path">Path to TransactionalRepository</param>
        /// <param name="fileAccess">Defines how the file will be opened in read, write, read/write mode</param>
        public TransactionalRepository(String path, FileAccess fileAccess) : this(path, false, fileAccess) {}

        /// <summary>
        /// Not supported for transactional repositories.
        /// </summary>
        /// <param name="bb"><see cref="BoundingBox"/> to check for countries contained within it</param>
        /// <exception cref="InvalidOperationException">Always thrown.</exception>
        public override Country[] GetCountriesIn(BoundingBox bb)
		{
		    throw new InvalidOperationException();
		}

        /// <summary>
        /// Held in memory only; SetCopyrightString replaces it and nothing here writes it to the
        /// database.
        /// </summary>
        private String _copyrightString = String.Empty;
        /// <summary>
        /// Guards InTransaction, the thread registry and the BEGIN/COMMIT/ROLLBACK commands. It is
        /// never held while a thread waits on _inTransactionEvent.
        /// </summary>
        private Object _transactionLock = new Object();
        /// <summary>
        /// Threads that called BeginTransaction and have not yet ended or aborted. A second
        /// BeginTransaction on the same thread is rejected here, before that thread would block on
        /// the event it is itself holding.
        /// </summary>
        private Dictionary<Thread, bool> _inTransactionThreads = new Dictionary<Thread, bool>();
        /// <summary>
        /// Starts signalled so the first BeginTransaction passes. Each WaitOne consumes the signal,
        /// and EndTransaction or AbortTransaction sets it again, releasing one waiting thread.
        /// </summary>
        AutoResetEvent _inTransactionEvent = new AutoResetEvent(true);

        /// <summary>
        /// CreateNative runs inside the base-constructor call, so Native already holds the opened
        /// handle here. Licensing is checked only after that open has happened.
        /// </summary>
        internal unsafe TransactionalRepository(String fname, bool skipLicensing, FileAccess fileAccess) : base(CreateNative(fname, fileAccess))
        {
            if (!skipLicensing)
                GeoBaseLicense.CheckCanUseTransactional();

            FileName = fname;
            _conn = new DBConnection(TransactionalInterop.GBTxGetDBHandle(Native));
            // GLOB is case-sensitive and treats _ literally, so only tables whose names start
            // exactly with gbtx_ are loaded, keyed by that full name.
            using (var tableStatement = _conn.Prepare("SELECT name,sql FROM sqlite_master WHERE type = 'table' AND name GLOB 'gbtx_*'"))
            {
                tables = new Dictionary<String, Table>();
                while (tableStatement.Read())
                {
                    var tableName = tableStatement.ReadText(0);
                    var sql = tableStatement.ReadText(1);
                    tables.Add(tableName, new Table(this, tableName, sql));
                }
            }
            // SQLite's LIKE ignores ASCII case, and the type = 'index' test admits every index, so
            // both virtual tables and ordinary indexes land in _indexes under their names.
            using (var indexStatement = _conn.Prepare("SELECT name,sql FROM sqlite_master WHERE sql like 'CREATE VIRTUAL TABLE%' or type = 'index'"))
            {
                _indexes = new Dictionary<String, Index>();
                while (indexStatement.Read())
                {
                    var indexName = indexStatement.ReadText(0);
                    var sql = indexStatement.ReadText(1);
                    _indexes.Add(indexName, new Index(this, indexName, sql));
                }
            }
            // Callbacks are registered last, so a native query arriving afterwards finds tables
            // and _indexes already filled.
            _rectangleQuery = QueryRectangleInterop;
            TransactionalInterop.TransactionalRepository_SetRectangleQuery(Native, _rectangleQuery);
            _nearestQuery = QueryNearestInterop;
            TransactionalInterop.TransactionalRepository_SetNearestQuery(Native, _nearestQuery);
        }

        /// <summary>
        /// Read opens the native repository read-only and ReadWrite opens or creates it. Write
        /// alone is rejected before any native call.
        /// </summary>
        private static IntPtr CreateNative(String fname, FileAccess fileAccess)
        {
            if (fileAccess == FileAccess.Read)
                return TransactionalInterop.GBTxOpenReadOnly(fname);
            if (fileAccess == FileAccess.ReadWrite)
                return TransactionalInterop.GBTxOpenOrCreate(fname);
            throw new UnexpectedArgumentException("Cannot open TransactionalRepository in write-only mode");
        }

        /// <summary>
        /// Drops registry entries whose thread is no longer alive; it runs only under
        /// _transactionLock, from BeginTransaction.
        /// </summary>
        void ClearDeadThreads()
        {
            foreach(Thread thread in _inTransactionThreads.Keys)
            {
                if(!thread.IsAlive)
                    _inTransactionThreads.Remove(thread);
            }
        }
        /// <summary>Indicates whether the repository is currently within a transaction or not</summary>
        public bool InTransaction { get; private set; }

        /// <summary>Marks the start of a transaction</summary>
        /// <exception cref="ReentrantTransactionException">A transaction has already been entered by this thread.</exception>
        public void BeginTransaction()
        {
            // The first locked section only records the calling thread, so the possibly long wait
            // below happens without the lock.
            lock(_transactionLock)
            {
                ClearDeadThreads();
                Thread currentThread = Thread.CurrentThread;
                if(_inTransactionThreads.ContainsKey(currentThread))
                    throw new ReentrantTransactionException();
                _inTransactionThreads[currentThread] = true;
            }

            // The wait is outside the lock because the thread that owns the open transaction must
            // take _transactionLock in EndTransaction or AbortTransaction to set the event again.
            _inTransactionEvent.WaitOne();

            lock (_transactionLock)
            {
                if (InTransaction)
                    throw new ReentrantTransactionException();
                // BEGIN and the change-count snapshot happen together under the lock, so
                // EndTransaction measures only changes made after BEGIN.
                DB.Execute("BEGIN");
                _beforeTransTotalChanges = DB.GetTotalChanges();
                InTransaction = true;
            }
        }

        /// <summary>
        /// Marks the end of a transaction. Increments the DB version if any changes were made.
        /// </summary>
        /// <exception cref="OperationOutsideTransactionException">Method called without being within a Transaction</exception>
        public void EndTransaction()
        {
            lock (_transactionLock)
            {
                if (!InTransaction)
                    throw new OperationOutsideTransactionException();

                // Example: a count of 12 at BEGIN and 15 now means rows changed, so user_version
                // goes from N to N+1. The bump runs before COMMIT and is committed along with
                // those changes.
                var afterTransTotalChanges = DB.GetTotalChanges();
                if (_beforeTransTotalChanges != afterTransTotalChanges)
                    VersionBump();

                DB.Execute("COMMIT");
                // The registry entry and the flag are cleared before Set, so the next thread
                // released by the event finds no open transaction.
                _inTransactionThreads.Remove(Thread.CurrentThread);
                InTransaction = false;

                _inTransactionEvent.Set();
            }
        }

        /// <summary>
        /// Writes user_version as the current Version plus one; for example, 7 becomes 8. Requiring
        /// an open transaction ties the bump to the commit or rollback of the changes that caused
        /// it.
        /// </summary>
        internal void VersionBump()
        {
            if (!InTransaction)
                throw new OperationOutsideTransactionException();
            DB.Execute(String.Format("PRAGMA user_version={0}", Version + 1));
        }

        /// <summary>
        /// Aborts the active transaction
        /// </summary>
        /// <exception cref="OperationOutsideTransactionException">Method called without being within a Transaction</exception>
        public void AbortTransaction()
        {
            // ROLLBACK also undoes any version bumps made in this transaction, including those
            // from CreateTable, because user_version is stored in the database header, which is
            // part of the transaction.
            lock (_transactionLock)
            {
                if (!InTransaction)
                    throw new OperationOutsideTransactionException();
                _inTransactionThreads.Remove(Thread.CurrentThread);
                DB.Execute("ROLLBACK");
                InTransaction = false;
                _inTransactionEvent.Set();
            }
        }

        /// <summary>
        /// Unmanaged resource manager
        /// </summary>
        /// <param name="disposing">If false, leaves unmanaged resources alone without deleting them</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls return at once. With disposing set, an open transaction is rolled
            // back before the tables and the connection are disposed. base.Dispose runs in both
            // modes.
            if (_isDisposed)
                return;
            if (disposing)
            {
                if (InTransaction)
                    AbortTransaction();
                foreach (Table table in tables.Values)
                    table.Dispose();
                _conn.Dispose();
            }
            _isDisposed = true;
            base.Dispose(disposing);
        }
        /// <summary><see cref="IndexCollection"/>Collection of indexes within the repository</summary>
        public IndexCollection Indexes { get { return new IndexCollection(_indexes); } }
        /// <summary><see cref="TableCollection"/>Collection of tables within the repository</summary>
        public TableCollection Tables { get { return new TableCollection(tables); } }

        /// <summary>
        /// Keyed by the full SQL name including gbtx_. The Tables property wraps this same
        /// dictionary in a new TableCollection on every read.
        /// </summary>
        private Dictionary<String, Table> tables;

        /// <summary>
        /// Add a table to the repository
        /// </summary>
        /// <param name="name">Name of table</param>
        /// <returns><see cref="Table"/>Instance of recently created <see cref="Table"/></returns>
        public Table CreateTable(String name)
        {
            // Example: "Roads" is lowercased to "roads", creates SQL table gbtx_roads with an id
            // INTEGER PRIMARY KEY column, and is registered under "gbtx_roads". Only names
            // matching NameCheck reach the formatted SQL, and a bad name is reported even outside
            // a transaction.
            lock (_transactionLock)
            {
                ValidateName(ref name);
                if (!InTransaction)
                    throw new OperationOutsideTransactionException();
                var sql = String.Format("CREATE TABLE gbtx_{0} (id INTEGER PRIMARY KEY)", name);
                _conn.Execute(sql);
                // Creating a table counts as a data change, so the version is raised inside the
                // caller's transaction.
                VersionBump();
                var t = new Table(this, "gbtx_" + name, sql);
                tables.Add("gbtx_" + name, t);
                return t;
            }
        }

        /// <summary>
        /// name is passed by ref so the caller continues with the lowercased form that was checked.
        /// </summary>
        internal static void ValidateName(ref String name)
        {
            name = name.ToLower();
            if (!NameCheck.Match(name).Success)
                throw new UnexpectedArgumentException("Name must consist entirely of alpha numeric characters: " + name);
        }

        /// <summary>
	    /// Returns a List of repositories that cover a specific country
	    /// </summary>
	    /// <param name="country">Country to search</param>
	    /// <returns>List of SimpleRepository that cover a given country</returns>
	    public override List<SimpleRepository> GetRepositoriesForCountry(Country country) { return new List<SimpleRepository>(); }

        /// <summary>
	    /// Gets the drive side of a country
	    /// </summary>
	    /// <param name="country">Country which you want to know the drive side of</param>
	    /// <returns>Driving Side of the country</returns>
	    public override DrivingSide GetDrivingSide(Country country)
        {
	        return DrivingSide.Unknown;
        }

        internal override TransactionalRepository[] GetTransactionals(String filename, bool skipLicensing, Country[] countries, BoundingBox boundingBox)
        {
            return new TransactionalRepository[0];
        }

		internal override bool HasDrillDownGeoCoder(Country country) { return false; }

        internal override IGeoCoder FindGeoCoder(Country country) { return null; }

        internal override IndividualDrillDownGeoCoder[] GetDrillDownGeoCoders(Country country)
        {
            return new IndividualDrillDownGeoCoder[0];
        }

        internal override IndividualAutocompleteGeocoder[] GetACGeoCoders(Country country)
        {
            return new IndividualAutocompleteGeocoder[0];
        }

        /// <summary>
        /// Indicates the vendor and version of the data for this repository. If the version of the repository
        /// is not known, then this will throw an InvalidOperationException.
        /// </summary>
        public override string VendorVersion { get { throw new InvalidOperationException(); } }

        /// <summary><c>False</c> as transactional repositories do not have global data</summary>
        public override bool HasGlobalData { get { return false; } }

        /// <summary>Copyright information for the repository</summary>
        public override string CopyrightString { get { return _copyrightString; } }

        /// <summary>
        /// Sets the copyright string for the repository
        /// </summary>
        /// <param name="copyright">Copyright information for the repository</param>
        public void SetCopyrightString(string copyright)
        {
            _copyrightString = copyright;
        }

        /// <summary>
        /// Retrieves the internal data version for the repository. This is used to check that there isn't 2 versions
        /// of the same data repository being worked with.
        /// <returns>Version number of this TransactionalRepository</returns>
        /// <exception cref="InvalidOperationException">Could not retrieve version from database</exception>
        /// </summary>
        protected long Version
        {
            // user_version is read as a 64-bit integer; VersionBump writes back this value plus
            // one.
            get
            {
                using(new EnsureTransaction(this))
                using (var version = _conn.Prepare("PRAGMA user_version"))
                {
                    if (!version.Read())
                        throw new InvalidOperationException();
                    return version.ReadInt64(0);
                }
            }
        }

        ///<summary>File name which was used to open this repository</summary>
        public String FileName { get; private set; }

        /// <summary>Empty array as it does not work for transactional repositories</summary>
        public override Country[] Countries { get { return new Country[0]; } }
        /// <summary>Empty array as it does not work on transactional repositories</summary>
        public override String[] Regions { get { return new String[0]; } }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if idxname is already present.
        /// </summary>
        internal void AddIndex(String idxname, Index ind)
        {
            _indexes.Add(idxname, ind);
        }

        /// <summary>
        /// Entry point called from native code through the registered rectangle callback.
        /// </summary>
        private unsafe void QueryRectangleInterop(NativeTableQuery* nativeTableQuery, ref Rectangle rect)
        {
            // Every exception is caught and dropped, so none propagates into the native caller.
            // Results reach the TableQuery only if PerformQuery gets as far as SetResults.
            try
            {
                var bbox = new BoundingBox(rect);
                PerformQuery(nativeTableQuery, (tableQuery, table, index, geometryColumn) =>
                    QueryWrappingRectangle(tableQuery, table, index, geometryColumn, bbox));
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Yields lazily, so the index queries run when RecordsToFeatures enumerates inside
        /// PerformQuery's EnsureTransaction scope.
        /// </summary>
        IEnumerable<Record> QueryWrappingRectangle(TableQuery tableQuery, Table table, Index index, string geometryColumn, BoundingBox bbox)
        {
            if (bbox.Left <= bbox.Right)
            {
                foreach (var rec in index.Query(new IntersectFilter(geometryColumn, bbox)))
                    yield return rec;
            }
            else
            {
                // A box with Left greater than Right crosses the 180° meridian and is split in
                // two. For example, Left 170 and Right -170 become one box from 170 to 180 and one
                // from -180 to -170, queried one after the other.
                var bboxLeft = new BoundingBox
                {
                    P1 = bbox.BottomLeft,
                    P2 = new LatLon(bbox.TopLeft.Lat, 180.0)
                };
                var bboxRight = new BoundingBox
                {
                    P1 = new LatLon(bbox.BottomRight.Lat, -180.0),
                    P2 = bbox.TopRight
                };
                foreach (var rec in index.Query(new IntersectFilter(geometryColumn, bboxLeft)))
                    yield return rec;
                foreach (var rec in index.Query(new IntersectFilter(geometryColumn, bboxRight)))
                    yield return rec;
            }
        }

        /// <summary>
        /// Finds the records nearest to location within maxDistanceMeters by growing a search box.
        /// On return, maxDistanceMeters is lowered to the nearest distance found.
        /// </summary>
        unsafe void QueryNearestInterop(NativeTableQuery* nativeTableQuery, LatLon location, ref double maxDistanceMeters)
        {
            try
            {
                // Lambdas cannot capture a ref parameter, so a local copy is tightened and written
                // back afterwards.
                var maxDistanceOut = maxDistanceMeters;
                PerformQuery(nativeTableQuery, (tableQuery, table, index, geometryColumn) =>
                {
                    // The search starts at a 50 m radius and doubles each round until a match is
                    // kept or the radius reaches the current limit.
                    var searchDistance = 50.0;
                    BoundingBox bbox;
                    List<Record> records;
                    do
                    {
                        // Clamping keeps the box from going past the limit, which may have been
                        // lowered by earlier rounds.
                        searchDistance = Math.Min(searchDistance, maxDistanceOut);
                        bbox = new BoundingBox(location);
                        bbox.Inflate(MathUtil.ConvertUnits(searchDistance, DistanceUnit.METERS, DistanceUnit.DEGREES));
                        records = new List<Record>(index.Query(new IntersectFilter(geometryColumn, bbox)));
                        // Anything other than a point or a polygon gets Double.MaxValue, so it
                        // never lowers the limit.
                        var distances = records.ConvertAll(record =>
                        {
                            var obj = record[geometryColumn];
                            if (obj is LatLon)
                                return ((LatLon) obj).DistanceTo(location, DistanceUnit.METERS);
                            if (obj is Geometry.Polygon)
                                return ((Geometry.Polygon) obj).DistanceTo(location, DistanceUnit.METERS);
                            return Double.MaxValue;
                        });
                        foreach (var distance in distances)
                            maxDistanceOut = Math.Min(maxDistanceOut, distance);
                        // Example with a 1000 m limit and one record 60 m away, caught by the 50 m
                        // box. The limit drops to 60 and expectedMax is 50, so the record is
                        // removed and the radius doubles to 100. The next round clamps to 60,
                        // finds the record at 60, keeps it and stops. Only records at the minimum
                        // distance survive.
                        var expectedMax = Math.Min(maxDistanceOut, searchDistance);
                        for (var i = records.Count - 1; i >= 0; --i)
                        {
                            if (distances[i] > expectedMax)
                                records.RemoveAt(i);
                        }
                        // Stops once something is kept or the radius already covers the limit.
                        // With nothing in range, for example a 100 m limit, the rounds are 50 then
                        // 100, and the result is an empty list.
                        if (records.Count != 0 || searchDistance >= maxDistanceOut)
                            break;
                        searchDistance *= 2.0;
                    } while (true);
                    return records;
                });
                // Skipped if an exception occurs, which leaves the caller's distance unchanged. It
                // also stays unchanged when the table has no R-tree and the strategy never runs.
                maxDistanceMeters = maxDistanceOut;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Builds the features handed back to native code: polygons and points are kept only when
        /// the query asks for that kind, and other geometry values are skipped.
        /// </summary>
        List<GISObject> RecordsToFeatures(TableQuery tableQuery, Table table, String geometryColumn, IEnumerable<Record> records)
        {
            var recordList = new List<GISObject>();
            foreach (var record in records)
            {
                var gometryField = record[geometryColumn];
                GISObject feature = null;
                if (gometryField is Geometry.Polygon)
                {
                    if (tableQuery.WantPolygons)
                        feature = new Polygon((Geometry.Polygon) gometryField);
                    else
                        continue;
                }
                else if (gometryField is LatLon)
                {
                    if (tableQuery.WantPoints)
                        feature = new PointFeature((LatLon) gometryField);
                    else
                        continue;
                }
                else
                    continue;
                // Copies every non-geometry field by its declared type: Integer via
                // Convert.ToInt64, String via String.Format (a null value becomes an empty
                // string), and Time by a DateTime cast. Fields of other types are not copied.
                foreach (var fieldTypePair in table.Fields)
                {
                    if (fieldTypePair.Key == geometryColumn)
                        continue;
                    if (fieldTypePair.Value == DataType.Integer)
                        feature[fieldTypePair.Key] = Convert.ToInt64(record[fieldTypePair.Key]);
                    else if (fieldTypePair.Value == DataType.String)
                        feature[fieldTypePair.Key] = String.Format("{0}", record[fieldTypePair.Key]);
                    else if (fieldTypePair.Value == DataType.Time)
                        feature[fieldTypePair.Key] = (DateTime) record[fieldTypePair.Key];
                }
                recordList.Add(feature);
            }
            return recordList;
        }

        /// <summary>
        /// Shared driver for both callbacks. It reads the native query, resolves the table,
        /// geometry column and R-tree index, runs the strategy, and stores converted features with
        /// SetResults.
        /// </summary>
        unsafe void PerformQuery(NativeTableQuery* nativeTableQuery, QueryDelegate action)
        {
            var tableQuery = new TableQuery(nativeTableQuery);
            using (new EnsureTransaction(this))
            {
                var tables = this.Tables;
                // A table name not in this repository leaves the query without results being set.
                if (tables.Names.Contains(tableQuery.TableName))
                {
                    var table = tables[tableQuery.TableName];
                    String geometryColumn = null;

                    foreach (var fieldTypePair in table.Fields)
                    {
                        if (!Table.IsGeometryType(fieldTypePair.Value))
                            continue;
                        geometryColumn = fieldTypePair.Key;
                        break;
                    }
                    // The first field with a geometry type is the one searched. A table without
                    // one also returns before setting results.
                    if (geometryColumn == null)
                        return;

                    Index rtree = null;
                    var indexes = table.Indexes;
                    foreach (var indexName in indexes.Names)
                    {
                        var index = indexes[indexName];
                        if (index.Type != IndexType.RTree)
                            continue;
                        rtree = index;
                        break;
                    }

                    IEnumerable<Record> recordList;
                    // Without an R-tree index, every record of the table is returned and the
                    // spatial strategy is not run at all.
                    if (rtree == null)
                        recordList = table.QueryAll();
                    else
                    {
                        recordList = action.Invoke(tableQuery, table, rtree, geometryColumn);
                    }
                    tableQuery.SetResults(RecordsToFeatures(tableQuery, table, geometryColumn, recordList));
                }
            }
        }
    }
}
