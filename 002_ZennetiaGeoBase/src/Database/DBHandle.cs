/*
 * Holds one native database pointer, either opened here or adopted from a caller, and keeps a list
 * of the statements prepared on it. Only a handle opened through Open is closed natively; an
 * adopted one is just zeroed. Dispose finalizes any statements still listed, then closes the
 * handle.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Database
{
	internal class DBHandle : IDisposable
	{
		private IntPtr pDB;
		private bool ownHandle = false;
		private List<IntPtr> m_Statements = new List<IntPtr>();

		public DBHandle()
		{ }
		public DBHandle(IntPtr handle)
		{
			pDB = handle;
			ownHandle = false;
		}
		internal SL_Result Open(string filename, DBOpenFlags flags)
		{
			if (Valid)
				throw new DatabaseException("Handle already open");

			SL_Result res = GBDBInterop.gbdb_open_v2(filename, ref pDB, flags, IntPtr.Zero);

			ownHandle = true;

			return res;
		}

		internal SL_Result Prepare(string sql, ref IntPtr stmt)
		{
			SL_Result res = GBDBInterop.gbdb_prepare(Ptr, sql, sql.Length, ref stmt, IntPtr.Zero);

			m_Statements.Add(stmt);

			return res;
		}

		bool disposed;

		internal void FinalizeStatement(IntPtr stmt)
		{
			// After disposal the handle no longer finalizes statements, so a late call does
			// nothing.
			if (disposed)
				return;
			GBDBInterop.gbdb_finalize(stmt);
			m_Statements.Remove(stmt);
		}

		internal void Close()
		{
			if (Valid)
			{
				if (ownHandle)
				{
					// A close failure is logged, not thrown, and the pointer is kept so a later Dispose can close it.
					if ((SL_Result)GBDBInterop.gbdb_close(pDB) != SL_Result.OK)
					{
						string error = GBMarshal.PtrToStringAnsi(GBDBInterop.gbdb_errmsg(pDB));
						var e = new DatabaseException(error);
						Diagnostics.Log.LogException(e);
						return;
					}
				}
				// Zeroing makes later Close calls no-ops and makes Ptr throw.
				pDB = IntPtr.Zero;
			}
		}

		private bool Valid
		{
			get
			{
				return pDB.ToInt64() != 0;
			}
		}


		/// <summary>
		/// A zero pointer means never opened or already closed; Ptr throws instead of passing it to
		/// native calls.
		/// </summary>
		internal IntPtr Ptr
		{
			get
			{
				if (Valid)
					return pDB;
				throw new DatabaseException("Invalid DB pointer");
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposed)
				return;
			// Statements are finalized before Close, and only on an explicit Dispose.
			if (disposing)
			{
				while (m_Statements.Count > 0)
				{
					IntPtr stmt = m_Statements[0];
					GBDBInterop.gbdb_finalize(stmt);
					m_Statements.RemoveAt(0);
				}
			}

			Close();
			disposed = true;
		}

		~DBHandle()
		{
			Dispose(false);
		}
	}
}
