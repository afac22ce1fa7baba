using System;

using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Database
{
	/// <summary>
	/// A SQLite database handle wrapper
	/// </summary>
	[Unobfuscated]
	internal class DBConnection : IDisposable
	{
		private DBHandle pDB;

		/// <summary>
		/// Accepts and ignores every result row, so Execute discards any query output.
		/// </summary>
		private static SL_Result HandleResult(IntPtr unused, int argc, IntPtr argv, IntPtr colnames)
		{
			return SL_Result.OK;
		}

		private void ThrowError()
		{
			string error = GBMarshal.PtrToStringAnsi(GBDBInterop.gbdb_errmsg(pDB.Ptr));
			throw new DatabaseException(error);
		}

		/// <summary>
		/// Prepare a SQL command for execution
		/// </summary>
		/// <param name="sql">The command, use '?' to show a bindable parameter</param>
		/// <returns>A PreparedStatement object with the SQL prepared for binding and execution</returns>
		[Unobfuscated]
		public PreparedStatement Prepare(string sql)
		{
			return Prepare(sql, false);
		}

		[Unobfuscated]
		public PreparedStatement Prepare(string sql, bool keepSql)
		{
			return new PreparedStatement(pDB, sql, keepSql);
		}

		/// <summary>
		/// Run an SQL command on the Database. This excludes prepared queries
		/// </summary>
		/// <param name="sql">The SQL command to execute</param>
		[Unobfuscated]
		public void Execute(string sql)
		{
			System.IntPtr errmsg = System.IntPtr.Zero;
			// On failure the native call fills errmsg, and that message is used instead of
			// gbdb_errmsg.
			SL_Result result = GBDBInterop.gbdb_exec(pDB.Ptr, sql, HandleResult, IntPtr.Zero, ref errmsg);
			if(result != SL_Result.OK)
			{
				throw new DatabaseException(GBMarshal.PtrToStringAnsi(errmsg));
			}
		}

		public void GetLastInsertRowId(ref long id)
		{
			GBDBInterop.gbdb_last_insert_rowid(pDB.Ptr, ref id);
		}

		public int GetTotalChanges()
		{
			return GBDBInterop.gbdb_total_changes(pDB.Ptr);
		}

		/// <summary>
		/// Opens read-write and creates the file if it does not exist.
		/// </summary>
		public DBConnection(string filename)
			: this(filename, DBOpenFlags.OPEN_READWRITE | DBOpenFlags.OPEN_CREATE)
		{
		}

		public DBConnection(string filename, DBOpenFlags flags)
		{
			pDB = new DBHandle();
			// Every open failure surfaces as FileNotFoundException, whatever the cause.
			if (pDB.Open(filename, flags) != SL_Result.OK)
			{
				throw new System.IO.FileNotFoundException("Failed to open Database");
			}
		}

		/// <summary>
		/// Wraps an existing native handle without owning it, so Close never closes it natively.
		/// </summary>
		internal DBConnection(IntPtr handle)
		{
			pDB = new DBHandle(handle);
		}

		/// <summary>
		/// Close the handle to the Database
		/// </summary>
		[Unobfuscated]
		public void Close()
		{
			pDB.Close();
		}

		private void Dispose(bool disposing)
		{
			// The handle is released only on explicit Dispose. DBHandle has its own finalizer for
			// the other case.
			if(disposing)
			{
				pDB.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~DBConnection()
		{
			Dispose(false);
		}
	}
}
