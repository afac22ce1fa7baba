using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Permissions;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using System.Security;

namespace Zennetia.GeoBase.Repositories
{
	/// <summary>
	/// Represents <see cref="Repository"/> wrapper. You can add any number of
	/// <see cref="LocalRepository"/> to it and make all of them work in the
	/// same way as when only one repository is used. It is useful when you have your own
	/// data to store and load it in a separate repository.
	/// </summary>
	/// <remarks>
	/// This class is multithread-safe.
	/// </remarks>
	/// <seealso cref="Repository"/>
	/// <seealso cref="Zennetia.GeoBase"/>
	public class MultiRepository : LocalRepository, IEnumerable<LocalRepository>
	{
        /// <summary>
        /// Returns string representation of the repository.
        /// </summary>
        /// <returns>The repositories, comma separated, in square brackets.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");

            string delim = string.Empty;

            for (int i = 0; i < _repositories.Count; i++)
            {
                sb.Append(delim + _repositories[i]);
                delim = ", ";
            }

            sb.Append("]");

            return sb.ToString();
        }

		List<LocalRepository> _repositories;

		bool _isDisposed;

        /// <summary>
        /// Returns all countries in specified <see cref="BoundingBox"/>.
        /// 
        /// See <see cref="Repository"/> or <see cref="LocalRepository"/>
        /// for more information.
        /// </summary>
        /// <param name="bb">Bounding box to get countries from.</param>
        /// <returns>Countries in the bounding box.</returns>
        public override Country[] GetCountriesIn(BoundingBox bb)
        {
            // The set drops countries that several repositories report for the same box.
            Set<Country> countries = new Set<Country>();

            foreach (LocalRepository repos in _repositories)
            {
                countries.AddRange(repos.GetCountriesIn(bb));
            }

            return countries.ToArray();
        }

        /// <summary>
        /// Returns <see cref="DrivingSide">DrivingSide</see> of specified <see cref="Country">Country.</see>
        /// </summary>
        /// <param name="country">The country to analyze.</param>
        /// <returns>Country driving side.</returns>
        public override DrivingSide GetDrivingSide(Country country)
        {
            // The first repository that knows the country wins; order of addition decides when two
            // repositories disagree.
            foreach (LocalRepository repos in _repositories)
            {
                DrivingSide side = repos.GetDrivingSide(country);
                if (side != DrivingSide.Unknown)
                    return side;
            }

            return DrivingSide.Unknown;
        }

        /// <summary>
        /// Gets count of LocalRepositories inside the MultiRepository.
        /// </summary>
        public int Count
        {
            get
            {
                return _repositories.Count;
            }
        }

        /// <summary>
        /// Gets repository at the specified position in the MultiRepository.
        /// </summary>
        /// <param name="index">The position to get the repository from.</param>
        /// <returns>The repository.</returns>
        public LocalRepository this[int index]
        {
            get
            {
                return _repositories[index];
            }
        }

        /// <summary>
        /// Gets the enumerator of all the added repositories.
        /// </summary>
        /// <returns>The <see cref="IEnumerator"/> for 
        /// added <see cref="LocalRepository"/>.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return _repositories[i];
            }
        }

        internal override IEnumerable<Repository> GetNestedRepositories()
        {
            // This repository comes first, followed by each child and, recursively, that child's
            // own nested repositories.
            yield return this;
            foreach(Repository repo in _repositories)
                foreach(Repository nestedRepo in repo.GetNestedRepositories())
                    yield return nestedRepo;
        }

		/// <summary>
		/// Returns list of all repositories which contains data for specified <see cref="Country"/>.
		/// </summary>
		/// <param name="Country">The country to get.</param>
		/// <returns>The list of repositories that contains data for specified country.</returns>
        public override List<SimpleRepository> GetRepositoriesForCountry(Country Country)
        {
            List<SimpleRepository> rv = new List<SimpleRepository>();


            foreach (LocalRepository repos in _repositories)
                rv.AddRange(repos.GetRepositoriesForCountry(Country));

            return rv;
        }

        internal override IndividualDrillDownGeoCoder[] GetDrillDownGeoCoders(Country country)
        {
            List<IndividualDrillDownGeoCoder> DDReposArray = new List<IndividualDrillDownGeoCoder>();
            foreach (LocalRepository repos in _repositories)
            {
                DDReposArray.AddRange(repos.GetDrillDownGeoCoders(country));
            }
            // Geocoder ids are renumbered across the combined list so they stay unique and run
            // 0..n-1; ids assigned by the individual repositories would clash. With two
            // repositories returning 2 and 3 geocoders, the ids become 0 through 4.
            for (int i = 0; i < DDReposArray.Count; i++)
                DDReposArray[i].geocoderid = i;

            return DDReposArray.ToArray();
        }

        internal override IndividualAutocompleteGeocoder[] GetACGeoCoders(Country country)
        {
            List<IndividualAutocompleteGeocoder> ACReposArray = new List<IndividualAutocompleteGeocoder>();
            foreach (LocalRepository repos in _repositories)
            {
                ACReposArray.AddRange(repos.GetACGeoCoders(country));
            }
            return ACReposArray.ToArray();
        }

        internal override Transactional.TransactionalRepository[] GetTransactionals(string filename, bool skipLicensing, Country[] countries, BoundingBox boundingBox)
        {
            List<Transactional.TransactionalRepository> transArray = new List<Transactional.TransactionalRepository>();
            foreach (LocalRepository repos in _repositories)
            {
                transArray.AddRange(repos.GetTransactionals(filename, skipLicensing, countries, boundingBox));
            }

            return transArray.ToArray();
        }

        /// <summary>
        /// Wraps an existing native multi-repository and adopts each repository it already holds,
        /// running the same region checks as AddRepository. A repository that fails the check is
        /// collected, not added, so every conflicting one is reported in one exception rather than
        /// the first.
        /// </summary>
        protected internal MultiRepository(IntPtr nat) : base (nat)
        {
            int RepositoryCount;

            RepositoryCount = RepositoryInterop.MReposGetRepositoryCount(Native);

            List<LocalRepository> duplicates = new List<LocalRepository>();
            Set<string> regions = new Set<string>();
            bool twoGlobal = false;

            _repositories = new List<LocalRepository>();
            for (int i = 0; i < RepositoryCount; i++)
            {
                LocalRepository repository = GetRepositoryByPtr(RepositoryInterop.MReposGetRepository(Native, i));

                try
                {
                    // CheckRegions runs before Add, so the repository is compared only against
                    // those accepted earlier in this loop; the first of two overlapping
                    // repositories is kept and the later one is rejected.
                    CheckRegions(repository);
                    _repositories.Add(repository);

                    repository.AddToMultiRepository();
                }
                catch (OverlappingRegionsException oex)
                {
                    duplicates.Add(repository);
                    twoGlobal = twoGlobal || oex.GlobalOverlap;

                    // Regions from all rejected repositories are merged, so the thrown exception
                    // lists every conflict found during construction.
                    foreach (string item in oex.Regions)
                        regions.Add(item);
                }
            }

            // Rejected repositories are still attached on the native side, so they must be
            // detached there before the exception is thrown.
            foreach (LocalRepository nativeRepo in duplicates)
                RemoveRepository(nativeRepo);
            
            if (duplicates.Count > 0)
                throw new OverlappingRegionsException(twoGlobal, regions);

            // Registration in the shared native-pointer map happens only after construction
            // succeeds, so a constructor that throws leaves no entry behind.
            lock (padlock)
            {
                nativeRepositories[Native] = new WeakReference(this);
            }
        }

        internal override IGeoCoder FindGeoCoder(Country Country)
        {
            foreach(LocalRepository repo in _repositories)
            {
                IGeoCoder rv = repo.FindGeoCoder(Country);
                if (rv != null)
                    return rv;
            }
            return null;
        }

        /// <summary>
        /// Gets largest value of vendor version of all loaded repositories.
        /// </summary>
		public override string VendorVersion
		{
			get
			{
				// An empty Version (0.0) is the starting point, and strings that cannot be parsed
				// are skipped. When no repository has a parsable version, the result is an empty
				// string rather than "0.0". For example, "2.1" and "2.10" give "2.10", because the
				// comparison is numeric and not textual.
				Version latestVersion = new Version();
				
				foreach (LocalRepository repositories in _repositories)
				{
					string ver = repositories.VendorVersion;

					if (!string.IsNullOrEmpty(ver))
					{
						try
						{
							Version v = new Version(ver);
							
							if (v > latestVersion)
							{
								latestVersion = v;
							}
						}
						catch (Exception)
						{
							/*
							 * Some repositories may have broken version numbers
							 * because they were never intended to be loaded in multirepos.
							 */
						}
					}
				}

				if (latestVersion != new Version())
				{
					return latestVersion.ToString();
				}
				else
				{
					return string.Empty;
				}
			}
		}

        /// <summary>
        /// Returns HasGlobalData property.
        /// 
        /// See <see cref="Repository"/> or <see cref="LocalRepository"/>
        /// for more information.
        /// </summary>
		public override bool HasGlobalData
		{
			get
			{
				foreach (LocalRepository repository in _repositories)
				{
					if (repository.HasGlobalData)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the copyright information of all loaded repositories.
		/// </summary>
		public override string CopyrightString
		{
			get
			{
				List<string> copyrights = new List<string>();
				
				foreach (LocalRepository repository in _repositories)
				{
					// Notices are split on commas and trimmed. A notice is kept only if no entry
					// already matches it case-insensitively, so "ACME" and "acme" appear once, in
					// the spelling seen first, and in order of first appearance.
					string[] parts = repository.CopyrightString.Split(',');
					
					foreach (string copyright in parts)
					{
						bool alreadyContained = false;
						string trimmedCopyright = copyright.Trim();
						string copyrightToCheck = trimmedCopyright.ToLower(System.Globalization.CultureInfo.InvariantCulture);

						if (!string.IsNullOrEmpty(trimmedCopyright))
						{
							foreach (string item in copyrights)
							{
								if (item.ToLower(System.Globalization.CultureInfo.InvariantCulture) == copyrightToCheck)
								{
									alreadyContained = true;
									break;
								}
							}

							/*
							 * If the copyright string is exactly "Zennetia" or starts with "Dalradex Connect"
							 * we do not add the separate copyright
							 */
							if ((copyrightToCheck == "zennetia") || /* old notice, it is here for a while */
                                copyrightToCheck.StartsWith("dalradex connect"))
							{
								alreadyContained = true;
							}

							if (!alreadyContained)
							{
								copyrights.Add(trimmedCopyright);
							}
						}
					}
				}

				return string.Join(", ", copyrights.ToArray());
			}
		}

        /// <summary>
        /// Gets array of <see cref="Country"/> in which this multirepository contains
        /// data for.
        /// </summary>
		public override Country[] Countries
		{
			get
			{
				List<Country> countries = new List<Country>();

				foreach (LocalRepository repos in _repositories)
				{
					foreach (Country c in repos.Countries)
					{
						// List.Contains gives a linear scan per country. The first occurrence
						// keeps its position, so the result follows the repository order.
						if (!countries.Contains(c))
						{
							countries.Add(c);
						}
					}
				}

				return countries.ToArray();
			}
		}

        /// <summary>
        /// Gets a joined list of regions of all loaded repositories.
        /// </summary>
        public override string[] Regions
        {
            get
            {
                List<string> regions = new List<string>();

                foreach (LocalRepository repos in _repositories)
                {
                    foreach (string f in repos.Regions)
                    {
                        // Duplicates are not removed here; CheckRegions relies on repositories
                        // never sharing a region name.
                        regions.Add(f);
                    }
                }

                return regions.ToArray();
            }
        }

        /// <summary>
        /// Gets all <see cref="BoundingBox"/> of all repositories.
        /// 
        /// Note that the order in which they should be probed is a flattened list
        /// of <see cref="BoundingBoxData"/>, so probe for
        /// each <see cref="BoundingBoxData">BoundingBoxData's</see> <see cref="BoundingBoxData.ProbeOrder"/>
        /// then look in its <see cref="BoundingBoxData">BoundingBoxes</see>.
        /// </summary>
        public override BoundingBox[] BoundingBoxes
        {
            get
            {
                List<BoundingBox> boundingboxes = new List<BoundingBox>();
                foreach (LocalRepository repos in _repositories)
                    boundingboxes.AddRange(repos.BoundingBoxes);

                return boundingboxes.ToArray();
            }
        }

        /// <summary>
        /// Gets flattened list of <see cref="RepositoryBoundingBoxData" />
        /// </summary>
        /// <value>
        /// The BoundingBoxData[]
        /// </value>
        public override RepositoryBoundingBoxData[] BoundingBoxData
        {
            get
            {
                List<RepositoryBoundingBoxData> BBOut = new List<RepositoryBoundingBoxData>();
                foreach (LocalRepository repos in _repositories)
                    BBOut.AddRange(repos.BoundingBoxData);

                return BBOut.ToArray();
            }
        }

        internal override bool HasDrillDownGeoCoder(Country country)
        {
            foreach (LocalRepository repo in _repositories)
            {
                if (repo.HasDrillDownGeoCoder(country))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Constructor with param.
        /// </summary>
        /// <param name="repository">The repositories to add.</param>
        public MultiRepository(params LocalRepository[] repository) : this ()
        {
            foreach (LocalRepository repos in repository)
            {
                AddRepository(repos);
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MultiRepository()
            : this(RepositoryInterop.MReposConstruct())
        {
        }

        /// <summary>
        /// Add repository to underlying repository.
        /// </summary>
        /// <param name="repos">The repository to add.</param>
        public void AddRepository(LocalRepository repos)
        {
            // The check runs outside the lock, so two concurrent adds of overlapping repositories
            // can both pass it.
            CheckRegions(repos);

			lock (padlock)
			{
				// The repository is marked as belonging to a multi-repository before it is added
				// to the managed list and the native list. The data query cache is cleared so
				// lookups cached before this call do not miss the new data.
				repos.AddToMultiRepository();
				_repositories.Add(repos);
                ClearDataQueryCache();
				RepositoryInterop.MReposAddRepository(Native, repos.Native);
			}
        }

        /// <summary>
        /// Add repository to underlying repository.
        /// </summary>
        /// <param name="repos">The repository to add.</param>
        public void Add(LocalRepository repos)
        {
            AddRepository(repos);
        }

        /// <summary>
        /// Check regions of specified repository to see
        /// if they are already contained in other repositories.
        /// 
        /// It also checks the repository for real duplicate world coverage.
        /// </summary>
        /// <param name="repos">The repository to check.</param>
        public void CheckRegions(LocalRepository repos)
        {
			/*
			 * This function could potentially be racy, but AddRepository is locked,
			 * so if this is the only function that adds items to the repositories
			 * list, then it shouldn't be a problem.
			 */

			bool twoGlobal = false;
			Set<string> conflictingRegions = new Set<string>();

			// Only one repository may carry world-wide data; a second one is rejected even when no
			// named region overlaps.
			if (HasGlobalData && repos.HasGlobalData)
			{
				twoGlobal = true;
			}

			foreach (string otherRegion in repos.Regions)
			{
				// Regions is the concatenated list of all added repositories, so the check costs
				// the product of the two region counts. Duplicate names within the incoming
				// repository itself are not compared here.
				foreach (string thisRegion in Regions)
				{
					if (otherRegion == thisRegion)
					{
						conflictingRegions.Add(thisRegion);
					}
				}
			}

			if (twoGlobal || conflictingRegions.Count > 0)
			{
				throw new OverlappingRegionsException(twoGlobal, conflictingRegions);
			}
        }


        /// <summary>
        /// Removes repository from the underlying repository.
        /// </summary>
        /// <param name="repos">The repository to remove.</param>
		public void RemoveRepository(LocalRepository repos)
		{
			lock (padlock)
			{
				// The native side is detached first, then the managed list, then the cache is
				// cleared, mirroring AddRepository in reverse. Removing a repository that was
				// never added still calls RemoveFromMultiRepository on it.
				RepositoryInterop.MReposRemoveRepository(Native, repos.Native);
				_repositories.Remove(repos);
                ClearDataQueryCache();

				repos.RemoveFromMultiRepository();
			}
		}

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating whether it is called from
        /// <see cref="Repository.Dispose()"/>.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns at once, so the nested repositories are detached only once.
            if (_isDisposed)
                return;

            if (_repositories != null)
            {
                // Each RemoveRepository call shrinks the list, so the loop always takes index 0
                // until the list is empty; a foreach would fail because the list changes during
                // enumeration.
                while (_repositories.Count > 0)
                {
                    RemoveRepository(_repositories[0]);
                }
            }

            _isDisposed = true;
			base.Dispose(disposing);
        }

        /// <summary>
        /// Loads all dlls in a folder as DataRepositories.
        /// </summary>
		public MultiRepository(string path)
            : this(RepositoryInterop.MReposLoadFolder(path))
		{}

        internal override void Accept(Action<Repository> action)
        {
            // The action is passed to the child repositories only and never invoked on the
            // multi-repository itself.
            foreach (LocalRepository repos in _repositories)
                repos.Accept(action);
        }

        /// <summary>
        /// Gets the enumerator of all the added repositories.
        /// </summary>
        /// <returns>The <see cref="IEnumerator{LocalRepository}"/> for 
        /// added <see cref="LocalRepository"/>.</returns>
        IEnumerator<LocalRepository> IEnumerable<LocalRepository>.GetEnumerator()
        {
			return _repositories.GetEnumerator();
        }

        internal override StreetLink[] QueryLinksCached(LatLon location)
        {
            // With several repositories, the base class merges the results through its own cache.
            // A single repository answers directly, which avoids a second cache layer. An empty
            // multi-repository returns an empty array, never null.
            if (_repositories.Count > 1)
                return base.QueryLinksCached(location);
            if (_repositories.Count == 1)
                return _repositories[0].QueryLinksCached(location);
            return new StreetLink[0];
        }

        internal override Street[] QueryStreetsCached(LatLon location)
        {
            if (_repositories.Count > 1)
                return base.QueryStreetsCached(location);
            if (_repositories.Count == 1)
                return _repositories[0].QueryStreetsCached(location);
            return new Street[0];
        }
    }
}
