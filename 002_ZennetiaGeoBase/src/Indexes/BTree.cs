using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Indexes
{
	/// <summary>
	/// Represents a B+ tree on disc. Mostly used internally for Ulongs
	/// but theoretically can be used for anything.
	/// </summary>
	[Unobfuscated]
	internal class BTree
	{
		/// <summary>
		/// Name of the B+ tree file, passed on to the local repository for every query.
		/// </summary>
		private string filename;

		/// <summary>
		/// Create a BTree object.
		/// </summary>
		/// <param name="fname">The actual filename of the datafile (not including Windows paths).</param>
		public BTree(string fname)
		{
			filename = fname;
		}

		/// <summary>
		/// Search for a certain key in the actual BTree.
		/// </summary>
		/// <param name="key">The ulong key to search for.</param>
		/// <param name="callback">The delegate to act on when a value is found.</param>
		/// <param name="obj">User-defined data to make available as a parameter to the callback (null if unused).</param>
		[Unobfuscated]
		public void Query(
			            ulong key,
			            BTreeResult callback,
			            object obj)
		{
			// Only a local repository can open the tree file, so any other repository kind ends
			// the call with an exception.
			var repo = Repository.CurrentThreadRepository as LocalRepository;

			if (repo == null)
				throw new UnavailableOnGeoStreamException("Cannot open BTree from non-local repository");

			repo.QueryBTree(
			               filename,
			               key,
			               delegate(System.IntPtr btree, System.IntPtr userData, System.IntPtr data)
				               {
					               // The native user-data pointer is ignored; the caller's obj is
					               // captured here and handed to the callback instead.
					               callback(btree, data, obj);
				               }
				);
		}

		

		/// <summary>
		/// Select all the ulong keys and values contained within this BTree.
		/// </summary>
		/// <param name="data">Receives the keys and values.</param>
		internal unsafe void GetAllKeysAndPagesUlongKey(out List<BTreeUlongKeyValue> data)
		{
			var repo = Repository.CurrentThreadRepository as LocalRepository;

			if (repo == null)
				throw new UnavailableOnGeoStreamException("Cannot open BTree from non-local repository");

			var len = 50000;
			var old_len = len;

			BTreeUlongKeyValue[] temp_data;
			do
			{
				// A negative length from the native call means the buffer was too small. The retry
				// doubles the last size: 50000, then 100000, and so on.
				if (len < 0)
					len = old_len * 2;

				old_len = len;
				temp_data = new BTreeUlongKeyValue[len];

				// Pins the array so the native side can write key/value pairs straight into it.
				// The buffer is never empty, since len starts at 50000.
				fixed (ulong* pointer = &temp_data[0].key)
				{
					var out_pointer = new System.IntPtr(pointer);
					repo.GetAllKeysAndPagesUlongKey(filename, out_pointer, out len);
				}
			} while (len < 0);

			// Only the first len entries were filled, so the rest of the buffer is dropped.
			var actualData = new BTreeUlongKeyValue[len];
			System.Array.Copy(temp_data, actualData, len);
			data = new List<BTreeUlongKeyValue>(actualData);
		}
	}
}
