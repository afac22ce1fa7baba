using System;
using Zennetia.GeoBase.Authentication;
using Zennetia.GeoBase.Navigation;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// Used to interface with a GeoBase Repository.
    /// </summary>
    public abstract class Repository : IDisposable
    {
        /// <summary>
        /// Each thread keeps its own value. It starts null on every thread, so
        /// CurrentThreadRepository falls back to Default until it is set.
        /// </summary>
        [ThreadStatic] static Repository _currentRepository;
        /// <summary>
        /// Lazy loading is not locked, so two threads may both read the native default on first
        /// access; the last write wins.
        /// </summary>
        static volatile Repository _default;
        bool _disposed;

        /// <summary>
        /// For getting a hash that is constant between repositories with the same data.
        /// </summary>
        public abstract int DatasetHashCode { get; }

        /// <summary>
        /// String formatted hex dump of DatasetHashCode.
        /// </summary>
        public string DatasetHashCodeString { get { return DatasetHashCode.ToString("X"); } }

        /// <summary>
        /// Returns the tiles this repository has data within in a format that will be easier to work w/ outside of the .Net code.
        /// </summary>
        public virtual BoundingBox[] BoundingBoxes
        {
            // With no boxes, no entry intersects, and the hash is taken over an empty joined
            // string.
            get { return new BoundingBox[0]; }
        }

        internal virtual RepositoryType RepositoryType
        {
            get { return RepositoryType.Unknown; }
        }

        /// <summary>
        /// Retrieves a list of BoundingBox Arrays and their matching Dataset hash.
        /// </summary>
        public virtual RepositoryBoundingBoxData[] BoundingBoxData
        {
            get
            {
                return new RepositoryBoundingBoxData[]
                {
                    new RepositoryBoundingBoxData()
                    {
                        Name = this.ToString(),
                        Hash = DatasetHashCodeString,
                        BoundingBoxes = this.BoundingBoxes,
                        RepositoryType = this.RepositoryType
                    }
                };
            }
        }

        /// <summary>
        /// Calculates a dataset hash consisting only of the included repositories in a given Bounding Box
        /// </summary>
        public string DatasetHashForBoundingBox(BoundingBox bbox, int datasetHashVersion)
        {
            var reposIntersecting = RepositoriesIntersectingBoundingBox(bbox);
            var hashes = new List<string>();
            reposIntersecting.ForEach(gbfsData =>
            {
                // Only Unknown and Region data count towards the hash, except on a
                // GeoStreamRepository, where every intersecting entry counts.
                if (DoesRepositoryTypeAffectTileVisuals(gbfsData.RepositoryType) ||  IsRunningOnAGeoStreamClient())
                    hashes.Add(gbfsData.Hash);
            });
            // Sorting makes the result independent of repository order: hashes "B2" and "A1"
            // always join as "A1,B2".
            hashes.Sort();
            var joinedHashes = string.Join(",", hashes.ToArray());
            using (var algorithm = Authenticator.GetHashAlgorithm(datasetHashVersion))
                return CalculateHash(joinedHashes, algorithm).Substring(0, 10);
        }

        bool IsRunningOnAGeoStreamClient()
        {
            return this is GeoStreamRepository;
        }

        [Obsolete("DatasetHashForBoundingBox(BoundingBox) is deprecated. Use DatasetHashForBoundingBox(BoundingBox bbox, int datasetHashVersion) instead, and look at updating calling code to support the newest version.")]
        public string DatasetHashForBoundingBox(BoundingBox bbox)
        {
            // Version 1 is fixed here, so callers of this overload always get the version-1 hash.
            return DatasetHashForBoundingBox(bbox, 1);
        }

        List<RepositoryBoundingBoxData> RepositoriesIntersectingBoundingBox(BoundingBox superTileBBox)
        {
            var list = new List<RepositoryBoundingBoxData>();
            foreach (var entry in BoundingBoxData)
            {
                foreach (var boundingBox in entry.BoundingBoxes)
                {
                    if (!boundingBox.Intersects(superTileBBox))
                        continue;
                    list.Add(entry);
                    // Stop at the first intersecting box so that each entry is added at most once.
                    break;
                }
            }
            return list;
        }

        internal static bool DoesRepositoryTypeAffectTileVisuals(RepositoryType repositoryType)
        {
            return repositoryType == RepositoryType.Unknown || repositoryType == RepositoryType.Region;
        }

        static string CalculateHash(string input, HashAlgorithm hashAlgorithm)
        {
            // Characters outside ASCII are encoded as '?', so names that differ only in those
            // characters hash the same.
            var inputBytes = Encoding.ASCII.GetBytes(input);
            var hash = hashAlgorithm.ComputeHash(inputBytes);
            var sb = new StringBuilder();
            foreach (var t in hash)
                sb.Append(t.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// For getting the best version of geobase data avaliable in the Repository
        /// </summary>
        public abstract string VendorVersion { get; }

        /// <summary>
        /// Used to determine if this Repository has global data or just data for specific countries.
        /// </summary>
        public abstract bool HasGlobalData { get; }

        /// <summary>
        /// Used to tell if a repository has any data about the given Country.
        /// </summary>
        public abstract bool HasCountry(Country country);

        /// <summary>
        /// Used to get the copyright string of the Repository. If there is no copyright string avaliable, its probably not a Zennetia repository.
        /// </summary>
        public abstract string CopyrightString { get; }

        /// <summary>
        /// Returns a possibly empty list of Countries this Repository has data for.
        /// </summary>
        public abstract Country[] Countries { get; }

        /// <summary>
        /// Returns a possibly empty list of Regions this Repository has data for.
        /// </summary>
        public abstract string[] Regions { get; }

        /// <summary>
        /// Used to retrieve information about what side the road is on. For example, in the US, DrivingSide.Right is returned because traffic drives on the right hand side of the road.
        /// </summary>
        public abstract DrivingSide GetDrivingSide(Country country);

        internal virtual IEnumerable<Repository> GetNestedRepositories()
        {
            // By default a repository contains only itself; composite types override this.
            yield return this;
        }

        internal static bool IsCurrentRepositoryGeoStream
        {
            get { return CurrentThreadRepository is GeoStreamRepository; }
        }

        /// <summary>
        /// Regexes are compiled only in 32-bit processes, where IntPtr.Size is 4; 64-bit processes
        /// use interpreted regexes.
        /// </summary>
        internal static readonly RegexOptions BestCompiledRegexSetting = IntPtr.Size == sizeof(int)  //  32 bit
        ?   RegexOptions.Compiled
        :   RegexOptions.None;

        static void CheckRepositoriesCanBeUsedOnEmulator(Repository value)
        {

        }

        /// <summary>
        /// Used to get the Over-Riding Default Repository for the entire process.
        /// </summary>
        public static Repository Default
        {
            get
            {
                if (_default == null)
                {
                    _default = LocalRepository.GetRepositoryByPtr(RepositoryInterop.IReposGetDefault());
                }
                return _default;
            }
            set
            {
                // Setting the same reference again skips the native call.
                if (_default == value)
                    return;
                // Only a LocalRepository has a native handle to install. Any other value,
                // including null, clears the native default only if one was set.
                if (value is LocalRepository)
                {
                    CheckRepositoriesCanBeUsedOnEmulator(value);
                    RepositoryInterop.IReposSetDefault(((LocalRepository)value).Native);
                }
                else if (_default != null)
                    RepositoryInterop.IReposSetDefault(IntPtr.Zero);
                // After null is set, the next get reloads the default from native code.
                _default = value;
            }
        }

        internal static Repository CurrentRepositoryOrNull
        {
            get { return _currentRepository; }
        }

        /// <summary>
        /// Gets and sets the Repository used on the current Thread of the Process.
        /// </summary>
        public static Repository CurrentThreadRepository
        {
            get { return _currentRepository ?? Default; }
            set
            {
                var original = _currentRepository;
                if (value == original)
                    return;
                // Null is allowed; it removes the thread override so that Default applies again.
                if (value != null && value.IsDisposed)
                    throw new ObjectDisposedException("Repository has been disposed");
                _currentRepository = value;
                if (value is LocalRepository)
                {
                    CheckRepositoriesCanBeUsedOnEmulator(value);
                    ((LocalRepository)value).SetThreadCurrent();
                }
                else
                    RepositoryInterop.IReposSetThreadCurrent(IntPtr.Zero);
            }
        }

        internal virtual void Accept(Action<Repository> action)
        {
            action(this);
        }

        /// <summary>
        /// Class Destructor
        /// </summary>
        ~Repository()
        {
            // The finalizer runs the same cleanup, including the native calls, with disposing
            // false.
            Dispose(false);
        }

        /// <summary>
        /// Releases the resources used by the repository.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns true if the repository was successfully disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// Called to release managed and unmanaged resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The thread-static field checked here belongs only to the thread running Dispose. A
            // finalizer runs on its own thread, so other threads that still hold this repository
            // as current are not cleared.
            _disposed = true;
            if (_currentRepository == this)
            {
                _currentRepository = null;
                RepositoryInterop.IReposSetThreadCurrent(IntPtr.Zero);
            }
            if (_default == this)
            {
                _default = null;
                RepositoryInterop.IReposSetDefault(IntPtr.Zero);
            }
        }
    }
}
