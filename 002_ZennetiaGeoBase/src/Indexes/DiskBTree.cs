using System;
using System.IO;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Indexes
{
	/// <summary>
	/// Provides an interface for TBTree structures that are being held in a disk file.
	/// <br/>
	/// 
	/// These are generally for one-off temporary searches that can be GC-collected
	/// on the slightest suggestion.
	/// </summary>
	[Unobfuscated]
	internal class DiskBTree : IDisposable
	{
		private string filename;
		private IntPtr btree;
		private bool disposed;
		
		/// <summary>
		/// Construct a DiskBTree using the specified passed on disk file as the source.
		/// <br/>
		/// 
		/// This will open the current BTree and prepare it for searching. The file MUST contain a valid 
		/// TBTree file header.
		/// </summary>
		/// <param name="fname">The fname.</param>
		/// <exception cref="System.IO.FileNotFoundException">If the selected file is invlid this exception will be thrown.</exception>
		public DiskBTree(string fname)
		{
			filename = fname;
			// A zero handle from the native open is reported as FileNotFoundException, so no
			// instance holds a zero handle from this constructor.
			btree = RepositoryInterop.OpenDiskBTree(filename);

			if (btree == IntPtr.Zero) {
				throw new FileNotFoundException();
			}
		}


		/// <summary>
		/// Used to construct an invalid DiskBTree object.
		/// <br/>
		/// 
		/// For use in a derived class that only wants to replace some methods.
		/// </summary>
		public DiskBTree()
		{
		}


		/// <summary>
		/// Query the BTree for a particular key.
		/// <br/>
		/// 
		/// For every branch that matches this key in the tree your callback will be called.
		/// </summary>
		/// <param name="key">The key to search for in the tree.</param>
		/// <param name="callback">The callback function to use to output results.</param>
		/// <param name="obj">An optional jucnk object that will be returned into your callback function.</param>
		[Unobfuscated]
		public void Query(ulong key, BTreeResult callback, object obj)
		{
			// The native userData argument is ignored. The callback gets the caller's obj instead,
			// with data passed second.
			RepositoryInterop.QueryDiskBTree(btree, key, new LocalRepository.NativeBTreeResult((pbtree, userData, data) => {
				callback(pbtree, data, obj);
			}));
		}

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			// The handle is already closed, so the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposed) {
				return;
			}

			// The flag is set before closing, so a second Dispose does nothing even if the close
			// throws.
			disposed = true;
			
			//We free all associated un-managed memory.
			if (btree != IntPtr.Zero) {
				RepositoryInterop.CloseDiskBTree(btree);
			}
		}

		~DiskBTree()
		{
			Dispose(false);
		}

		#endregion
	}
}
