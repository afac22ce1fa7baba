using System;
using System.Runtime.InteropServices;
using System.IO;

using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GBDiagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Database
{
	using Polygon = Zennetia.GeoBase.Geometry.Polygon;

	/// <summary>
	/// Class for executing prepared SQL commands
	/// </summary>
	[Unobfuscated]
	internal class PreparedStatement : IDisposable
	{
		private DBHandle pDB;
		private IntPtr stmt;

		/// <summary>
		/// The prepared SQL
		/// </summary>
		[Unobfuscated]
		public string SQL;

		/// <summary>
		/// Stored dates are whole seconds from this epoch. Both DateTime binds and ReadDateTime use
		/// it, so changing it shifts every stored date. For example, 2005-01-02 00:00 is stored as
		/// 86400.
		/// </summary>
		public DateTime EpochTime = new DateTime(2005, 01, 01);

		[Unobfuscated]
		public delegate long GetTimeDelegate(TimeSpan t);

		[Unobfuscated]
		public GetTimeDelegate DateTimeGet = (TimeSpan t) => (long)t.TotalSeconds;

		public delegate TimeSpan SetTimeDelegate(long t);

		/// <summary>
		/// This is the inverse of DateTimeGet. Replacing one without the other makes read dates
		/// differ from the ones that were bound.
		/// </summary>
		public SetTimeDelegate DateTimeSet = (long t) => TimeSpan.FromSeconds(t);

		/// <summary>
		/// Construct a prepared statement from a connection and SQL text
		/// </summary>
		/// <param name="pdb">The connection to execute commands on</param>
		/// <param name="sql">The SQL text to prepare</param>
		internal PreparedStatement(DBHandle pdb, string sql, bool keepSql)
		{
			pDB = pdb;

			if(keepSql)SQL = sql;

			SL_Result res = pdb.Prepare(sql, ref stmt);
			CheckError(res);
			MemoryTracker.StartTracking(stmt);
		}

		private void CheckError(SL_Result res)
		{
			if (res != SL_Result.OK)
				ThrowError();
		}

		private void ThrowError()
		{
			string error = GBMarshal.PtrToStringAnsi(GBDBInterop.gbdb_errmsg(pDB.Ptr));
			throw new DatabaseException(error);
		}

		/// <summary>
		/// Bind an integer to a prepared column
		/// </summary>
		/// <param name="col">The column name</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(string col, int value)
		{
			// Named overloads add the "@" themselves. Pass the bare name, and write the parameter
			// as @name in the SQL.
			var res = GBDBInterop.gbdb_binds_int(stmt, "@" + col, value);
			CheckError(res);
		}

		/// <summary>
		/// Bind a null to a prepared column
		/// </summary>
		/// <param name="col">The column name</param>
		public void BindNull(string col)
		{
			var res = GBDBInterop.gbdb_binds_null(stmt, "@" + col);
			CheckError(res);
		}
		/// <summary>
		/// Bind a double value to a prepared column
		/// </summary>
		/// <param name="col">The column name</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(string col, double value)
		{
			var res = GBDBInterop.gbdb_binds_double(stmt, "@" + col, value);
			CheckError(res);
		}
		[Unobfuscated]
		public void Bind(string col, LatLon value)
		{
			long val = (long)value.AsInt64;
			var res = GBDBInterop.gbdb_binds_int64(stmt, "@" + col, val);
			CheckError(res);
		}
		/// <summary>
		/// Bind an Int64 value to a prepared column
		/// </summary>
		/// <param name="col">The column name</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(string col, long value)
		{
			var res = GBDBInterop.gbdb_binds_int64(stmt, "@" + col, value);
			CheckError(res);
		}
		/// <summary>
		/// Bind a string to a prepared column
		/// </summary>
		/// <param name="col">The column name</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(string col, string value)
		{
			int passedLength;
			// The UTF-8 buffer is freed in finally even if binding throws. The result is checked
			// only after that.
			IntPtr ptr = StringUtil.StringToHGlobalUTF8(value, out passedLength);
			SL_Result res;
			try
			{
				res = GBDBInterop.gbdb_binds_text(stmt, "@" + col, ptr, passedLength);
			}
			finally
			{
				GBMarshal.FreeHGlobal(ptr);
			}
			CheckError(res);
		}

		[Unobfuscated]
		public void Bind(string col, byte[] value)
		{
			IntPtr length = new IntPtr(-1);
			var res = GBDBInterop.gbdb_binds_blob(stmt, "@" + col, value, value.Length, length); /* new IntPtr(-1) is a special case that says to sqlite3 it owns the data */
			CheckError(res);
		}

		[Unobfuscated]
		public void Bind(string col, DateTime value)
		{
			var offset = (value - EpochTime);
			var res = SL_Result.OK;
			// MaxValue is bound one second lower, as in the index overload. Reading it back gives
			// 9999-12-31 23:59:58, not MaxValue.
			if (value == DateTime.MaxValue)
			{
				res = GBDBInterop.gbdb_binds_int64(stmt, "@" + col, DateTimeGet(offset) - 1);
			}
			else
			{
				res = GBDBInterop.gbdb_binds_int64(stmt, "@" + col, DateTimeGet(offset));
			}
			CheckError(res);
		}

		/// <summary>
		/// Bind an integer to a prepared column
		/// </summary>
		/// <param name="col">The column index</param>
		/// <param name="value">The value to bind</param>
		public void Bind(int col, int value)
		{
			var res = GBDBInterop.gbdb_bind_int(stmt, col, value);
			CheckError(res);
		}

		/// <summary>
		/// Bind a nullable integer to a prepared column
		/// </summary>
		/// <param name="col">The column index</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void BindNullInt(int col, int value)
		{
			// Zero is bound as NULL, so this overload can never store a real 0. A NULL read
			// through ReadInt comes back as 0.
			if(value == 0)
				CheckError(GBDBInterop.gbdb_bind_null(stmt, col));
			else
			{
				var res = GBDBInterop.gbdb_bind_int(stmt, col, value);
			CheckError(res);
		}
		}
		/// <summary>
		/// Bind a double value to a prepared column
		/// </summary>
		/// <param name="col">The column index</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(int col, double value)
		{
			var res = GBDBInterop.gbdb_bind_double(stmt, col, value);
			CheckError(res);
		}

		[Unobfuscated]
		public void Bind(int col, LatLon value)
		{
			long val = (long)value.AsInt64;
			var res = GBDBInterop.gbdb_bind_int64(stmt, col, val);
			CheckError(res);
		}

		/// <summary>
		/// Bind an Int64 value to a prepared column
		/// </summary>
		/// <param name="col">The column index</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(int col, long value)
		{
			var res = GBDBInterop.gbdb_bind_int64(stmt, col, value);
			CheckError(res);
		}
		/// <summary>
		/// Bind a byte array to a prepared column
		/// </summary>
		/// <param name="col">The column index</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(int col, byte[] value)
		{
			IntPtr length = new IntPtr(-1);
			var res = GBDBInterop.gbdb_bind_blob(stmt, col, value, value.Length, length); /* new IntPtr(-1) is a special case that says to sqlite3 it owns the data */

			CheckError(res);
		}

		/// <summary>
		/// Bind a string to a prepared column
		/// </summary>
		/// <param name="col">The column index</param>
		/// <param name="value">The value to bind</param>
		[Unobfuscated]
		public void Bind(int col, string value)
		{
			int passedLength;
			IntPtr ptr = StringUtil.StringToHGlobalUTF8(value, out passedLength);
			SL_Result res;
			try
			{
				res = GBDBInterop.gbdb_bind_text(stmt, col, ptr, passedLength);
			}
			finally
			{
				GBMarshal.FreeHGlobal(ptr);
			}
			CheckError(res);
		}

		[Unobfuscated]
		public void Bind(int col, DateTime value)
		{
			var offset = (value - EpochTime);
			if (value == DateTime.MaxValue)
			{
				Bind(col, DateTimeGet(offset)-1);//Take off 1 second so it's within sqlite's Date Range
			}
			else
			{
				Bind(col, DateTimeGet(offset));
			}
		}

		#region Step

		/// <summary>
		/// Step, then reset.
		/// </summary>
		[Unobfuscated]
		public void Run()
		{
			// Only the reset result is checked. The statement is always reset, so it can be bound
			// and run again.
			var res = GBDBInterop.gbdb_step(stmt);

			res = GBDBInterop.gbdb_reset(stmt);


			CheckError(res);
		}
		#endregion

		/// <summary>
		/// Reset the prepared statement
		/// </summary>
		[Unobfuscated]
		public void Reset()
		{
			GBDBInterop.gbdb_reset(stmt);
		}

		/// <summary>
		/// Step the SQL
		/// </summary>
		/// <returns>True if there are values</returns>
		[Unobfuscated]
		public bool Read()
		{
			// ROW means a row is ready. DONE resets the statement so the next Read starts the
			// query over. Any other result throws.
			var res = GBDBInterop.gbdb_step(stmt);
			
			if (res == SL_Result.ROW)
				return true;
			else if (res == SL_Result.DONE)
			{
				var res2 = GBDBInterop.gbdb_reset(stmt);

				return false;
			}

			ThrowError();
			return false;
		}

		/// <summary>
		/// Read an int from the current row
		/// </summary>
		/// <param name="col">The column index</param>
		/// <returns></returns>
		[Unobfuscated]
		public int ReadInt(int col)
		{
			return GBDBInterop.gbdb_column_int(stmt, col);
		}

		/// <summary>
		/// Read the length of a blob data
		/// </summary>
		/// <param name="col">Column</param>
		/// <returns>The length of the data in the column</returns>
		public int ReadBlobLength(int col)
		{
			return GBDBInterop.gbdb_column_bytes(stmt, col);
		}

		/// <summary>
		/// Read blob data from the current row
		/// </summary>
		/// <param name="col">The column</param>
		/// <returns>The blob data in byte</returns>
		[Unobfuscated]
		public byte[] ReadBlob(int col)
		{
			// A NULL column, and in SQLite an empty blob, gives a null pointer. In that case this
			// returns null, not an empty array.
			int length = this.ReadBlobLength(col);
			var data = new byte[length];

			if (ReadBlob(col, data, 0, length))
				return data;
			else
				return null;
		}

		[Unobfuscated]
		public bool ReadBlob(int col, byte[] ret, int startIndex, int length)
		{
			// The native pointer is only valid for the current row, so it is copied at once. ret
			// must hold startIndex + length bytes, or Marshal.Copy throws.
			IntPtr ptr = GBDBInterop.gbdb_column_blob(stmt, col);
			if (ptr == IntPtr.Zero)
				return false;
			Marshal.Copy(ptr, ret, startIndex, length);

			return true;
		}

		/// <summary>
		/// Read a LatLon from the current row
		/// </summary>
		/// <param name="col">The column index</param>
		/// <returns></returns>
		[Unobfuscated]
		public LatLon ReadLatLon(int col)
		{
			long raw = 0;
			GBDBInterop.gbdb_column_int64(stmt, col, ref raw);
			// unchecked keeps the bit pattern, matching the long cast in Bind(LatLon), so values
			// that are negative as long still round-trip.
			var LatLon = new LatLon(unchecked((ulong)raw));
			return LatLon;
		}

		/// <summary>
		/// Read an int64 from the current row
		/// </summary>
		/// <param name="col">The column index</param>
		/// <returns></returns>
		[Unobfuscated]
		public long ReadInt64(int col)
		{
			long ret = 0;
			GBDBInterop.gbdb_column_int64(stmt, col, ref ret);
			return ret;
		}

		/// <summary>
		/// Read a string from the current row
		/// </summary>
		/// <param name="col">The column index</param>
		/// <returns></returns>
		[Unobfuscated]
		public string ReadText(int col)
		{
			// A NULL column returns null, not an empty string.
			IntPtr gbStr = GBDBInterop.gbdb_column_text(stmt, col);
			if (gbStr == IntPtr.Zero)
				return null;
			string ret = StringUtil.GBStringToString(new GBMarshalHelper.gb_string { stringId = gbStr });
			return ret;
		}

		public DateTime ReadDateTime(int col)
		{
			// For example, a stored 3600 reads back as 2005-01-01 01:00.
			var val = DateTimeSet(ReadInt64(col));
			return EpochTime.Add(val);
		}

		/// <summary>
		/// Read a double from the current row
		/// </summary>
		/// <param name="col">The column index</param>
		/// <returns></returns>
		public double ReadDouble(int col)
		{
			double ret = 0;
			GBDBInterop.gbdb_column_double(stmt, col, ref ret);
			return ret;
		}

		public Polygon ReadPolygon(int col)
		{
			// A NULL column makes ReadBlob return null, and MemoryStream then throws
			// ArgumentNullException.
			var blob = ReadBlob(col);
			using (var br = new BinaryReader(new MemoryStream(blob)))
				return ReadPolygon(br);
		}

		/// <summary>
		/// Format: Int32 ring count, then for each ring an Int32 point count followed by that many
		/// UInt64 points, little-endian. One ring of 4 points takes 4 + 4 + 32 = 40 bytes.
		/// Truncated data throws EndOfStreamException, and a negative count throws
		/// OverflowException.
		/// </summary>
		public Polygon ReadPolygon(BinaryReader br)
		{
			int numRings = br.ReadInt32();
			var rings = new LineString[numRings];
			for (int i = 0; i < numRings; i++)
				rings[i] = ReadRing(br);
			return new Polygon(rings);
		}
		private static LineString ReadRing(BinaryReader br)
		{
			int numPoints = br.ReadInt32();
			var points = new LatLon[numPoints];

			for (int i = 0; i < numPoints; i++)
				points[i] = new LatLon(br.ReadUInt64());

			return new LineString(points);
		}

		public byte[] WritePolygon(Polygon poly)
		{
			using (var ms = new MemoryStream())
			{
				// Disposing the writer flushes it before ToArray. ToArray still works on the
				// closed MemoryStream.
				using (var bw = new BinaryWriter(ms))
					WritePolygon(poly, bw);
				return ms.ToArray();
			}
		}

		public void WritePolygon(Polygon poly, BinaryWriter bw)
		{
			// This count must equal the number of rings AllRings yields (outer plus inner), or
			// ReadPolygon misparses. The UInt32 point count takes the same 4 bytes that ReadRing
			// reads as Int32.
			bw.Write(poly.InnerRings.Length + 1);
			foreach (Polygon.Ring ring in poly.AllRings)
			{
				bw.Write((UInt32)ring.Points.Length);
				foreach (var point in ring.Points.Points)
					bw.Write(point.AsInt64);
			}
		}

		///Returns the last rowID if the sqlite command is
		///INSERT on a table with an INTEGER PRIMARY KEY column
		///Returns 0 if otherwise.
		public long LastRowId
		{
			get
			{
				long ret = 0;
				// The row id is per connection, so it reflects the latest insert by any statement
				// on pDB.
				GBDBInterop.gbdb_last_insert_rowid(pDB.Ptr, ref ret);
				return ret;
			}
		}

		public int NumColumns { get { return GBDBInterop.gbdb_column_count(stmt); } }

		/// <summary>
		/// Gets the name of a column
		/// </summary>
		/// <param name="i">The column index</param>
		/// <returns>The name of the column</returns>
		public string ColumnName(int i)
		{
			return GBMarshal.PtrToStringAnsi(GBDBInterop.gbdb_column_name(stmt, i));
		}

		internal SL_DataType ColumnType(int col)
		{
			return GBDBInterop.gbdb_column_type(stmt, col);
		}

		private void Dispose(bool disposing)
		{
			// This runs from both Dispose and the finalizer. Finalizing through the connection
			// also removes the handle from the connection's list. After the connection is
			// disposed, that call does nothing, because all statements were already finalized.
			MemoryTracker.StopTracking(stmt);
			pDB.FinalizeStatement(stmt);
			stmt = IntPtr.Zero;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PreparedStatement()
		{
			Dispose(false);
		}
	}
}
