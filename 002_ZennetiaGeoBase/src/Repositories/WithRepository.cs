using System;
using System.Threading;

namespace Zennetia.GeoBase.Repositories
{
	/// <summary>
	/// Sets the repository on the current thread when created and sets it back
	/// again when disposed.
	/// </summary>
	/// <example>
	/// using (new WithRepository(repo))
	/// {
	/// 	... use repo via Repository.CurrentThreadRepository ...
	/// }
	/// </example>
	public class WithRepository : IDisposable
	{
		private Repository _oldRepo;
		private Repository _repo;
		private Thread _thread;

		/// <summary>
		/// Sets the repository on the current thread to @repo.
		/// </summary>
		public WithRepository(Repository repo)
		{
			// The thread is recorded here, but Dispose restores the repository on whatever thread
			// calls it.
			_thread = Thread.CurrentThread;
			// Saves the previous repository, possibly null, so nested uses unwind in reverse
			// order; disposing out of order restores the wrong repository.
			_oldRepo = Repository.CurrentRepositoryOrNull;
			Repository.CurrentThreadRepository = _repo = repo;
		}

		/// <summary>
		/// Sets the repository on the current thread back to it's original
		/// value.
		/// </summary>
		public void Dispose()
		{
			Repository.CurrentThreadRepository = _oldRepo;
		}
	}
}
