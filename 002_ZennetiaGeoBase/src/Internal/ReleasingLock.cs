using System;
using System.Threading;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// Holds a reader lock for a using block and releases every lock the thread took on it,
	/// the writer lock AcquireWrite may have taken included, when the block ends.
	/// </summary>
	internal sealed class ReleasingLock : IDisposable
	{
		readonly ReaderWriterLock _lock;

		public ReleasingLock(ReaderWriterLock rwLock)
		{
			_lock = rwLock;
			_lock.AcquireReaderLock(Timeout.Infinite);
		}

		public void Dispose()
		{
			_lock.ReleaseLock();
		}
	}

	internal static class ReaderWriterLockExtensions
	{
		/// <summary>
		/// Under a reader lock: when needsWrite holds, upgrades to the writer lock and asks again,
		/// since another thread may have written meanwhile. True when the caller holds the writer
		/// lock and still needs to write.
		/// </summary>
		public static bool AcquireWrite(this ReaderWriterLock rwLock, Func<bool> needsWrite)
		{
			if (!needsWrite())
				return false;
			rwLock.UpgradeToWriterLock(Timeout.Infinite);
			return needsWrite();
		}
	}
}
