/*
 * Opens native BK-tree index files, one per local repository that holds the named file, and merges
 * their query results. BKTree requires the current thread's repository to be a LocalRepository. It
 * walks a MultiRepository, optionally only the repositories for one country, and passes each
 * repository's Id as the native file number. A query marshals the string to ANSI, runs the native
 * search on every tree, and drains each native result iterator into a map from result name to item
 * list. The per-name lists are then concatenated across trees. Disposing a BKTree closes every
 * tree it opened.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Indexes
{
	internal class IndividualBKTree : IDisposable
	{
		private IntPtr m_bktree;

		public IndividualBKTree(string filename, int file_number)
		{
			var nativeName = GBMarshal.StringToHGlobalAnsi(filename);
			try {
				// The ANSI copy of the name is released in the finally block whether or not
				// opening throws.
				m_bktree = GBInterop.OpenBKTree(nativeName, file_number);
			}
			finally {
				GBMarshal.FreeHGlobal(nativeName);
			}
		}

		public unsafe Dictionary<string, List<uint>> QueryBKTree(string query)
		{
			var results = new Dictionary<string, List<uint>>();

			var nativeQuery = GBMarshal.StringToHGlobalAnsi(query);
			
			try {
				GBInterop.QueryBKTree(m_bktree, nativeQuery);
			}
			finally {
				GBMarshal.FreeHGlobal(nativeQuery);
			}
			
            // The iterator is taken from the tree handle, so it must be created after QueryBKTree
            // has run on that handle.
            var iterator = GBInterop.GetBKResultIterator(m_bktree);
			try {
				while (GBInterop.BKResultIteratorMoveNext(iterator) != 0) {
				    IntPtr resultName;
				    uint resultCount;
				    GBInterop.BKResultGetResult(iterator, out resultName, out resultCount);
                    var resultItems = new uint[resultCount];
                    fixed (uint* p = &resultItems[0]) {
                        GBInterop.BKResultGetResultItems(iterator, p);
                    }
				    // If the iterator yields the same name twice, the later item list replaces the
				    // earlier one.
				    results[GBMarshal.PtrToStringAnsi(resultName)] = new List<uint>(resultItems);
				}
			}
			finally {
				GBInterop.FreeBKResultIterator(iterator);
			}
			
			return results;
		}


		#region IDisposable

		bool disposed = false;

		private void Dispose(bool disposing)
		{
			if (disposed)
				return;

			// The disposed flag makes repeated Dispose calls and the finalizer after Dispose skip
			// the native close.
			GBInterop.CloseBKTree(m_bktree);

			disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		~IndividualBKTree()
		{
			Dispose(false);
		}

		#endregion
	}

	internal class BKTree : IDisposable
	{
		/// <summary>
		/// Keyed by tree instance, so each repository holding the file gets its own entry.
		/// </summary>
		private Dictionary<IndividualBKTree, uint> m_bktrees = new Dictionary<IndividualBKTree, uint>();

		public BKTree(string filename)
		{
			CheckRepository();
			LoadBKTree(Repository.CurrentThreadRepository, filename);
		}
		
		public BKTree(string filename, Country cntry)
		{
			CheckRepository();
			LoadBKTree(Repository.CurrentThreadRepository, filename, cntry);
		}

		private void CheckRepository()
		{
			if (!(Repository.CurrentThreadRepository is LocalRepository)) {
				throw new RepositoryLoadException("Current thread repository needs to be a local repository");
			}
		}

		private void LoadBKTree(Repository repo, string filename)
		{
			// A MultiRepository is expanded recursively, and only its SimpleRepository members
			// open files.
			if (repo is MultiRepository) {
				foreach (SimpleRepository sr in (repo as MultiRepository)) {
					LoadBKTree(sr, filename);
				}
			}
			else {
				var localrepo = repo as SimpleRepository;
				if (localrepo.FileExists(filename)) {
					m_bktrees[new IndividualBKTree(filename, (int) localrepo.Id)] = localrepo.Id;
				}
			}
		}

		private void LoadBKTree(Repository repo, string filename, Country cntry)
		{
			if (repo is MultiRepository) {
				foreach (SimpleRepository sr in (repo as MultiRepository).GetRepositoriesForCountry(cntry)) {
					LoadBKTree(sr, filename, cntry);
				}
			}
			else {
				var localrepo = repo as SimpleRepository;
				// A simple repository is used only if it lists the country.
				if (ArrayUtils.Contains<Country>(localrepo.Countries, cntry)) {
					if (localrepo.FileExists(filename)) {
						m_bktrees[new IndividualBKTree(filename, (int) localrepo.Id)] = localrepo.Id;
					}
				}
			}
		}

		public Dictionary<string, List<uint>> Query(string query)
		{
			var results = new Dictionary<string, List<uint>>();

			foreach (var kvp in m_bktrees) {
				var result = kvp.Key.QueryBKTree(query);

				foreach (var res in result) {
					if (!results.ContainsKey(res.Key)) {
						results[res.Key] = new List<uint>();
					}

					// Lists are appended, not replaced. For example, if one tree returns x:[1] and
					// another returns x:[2,3], the result is x:[1,2,3].
					results[res.Key].AddRange(res.Value);
				}
			}

			return results;
		}

		#region IDisposable

		bool disposed = false;

		private void Dispose(bool disposing)
		{
			if (disposed)
				return;

			foreach (var bktree in m_bktrees.Keys) {
				bktree.Dispose();
			}

			disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		~BKTree()
		{
			Dispose(false);
		}

		#endregion
	}
}
