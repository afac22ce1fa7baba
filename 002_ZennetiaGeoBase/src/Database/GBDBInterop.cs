/*
 * Bridges managed code to the native library `libgeobase.so`, which takes connection and statement
 * handles declared as the native types `sqlite3*` and `sqlite3_stmt*`. Each extern is private and
 * is reached through an internal wrapper of the same name without the `_interop_` prefix. Each
 * wrapper follows the same path: rethrow any stored `Settings.LoadError`, encode any string
 * argument as null-terminated UTF-8 and pin it, call the extern, and pass the native error code
 * and message pair to `Error.HandleError`. Only after that does it return the result. An access
 * violation raised during the call is rethrown as a new `AccessViolationException` carrying only
 * the original message. Callers own every handle and native pointer that passes through here; the
 * class itself keeps no state.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Database
{
	/// <summary>
	/// Groups raw native entry points and their managed wrappers; callers outside this class see
	/// only the internal wrappers, which add the load check, string encoding and error reporting
	/// around each extern.
	/// </summary>
	[InteropClass]
	class GBDBInterop
	{
		#region externs
		/// <summary>
		/// Library name that every `DllImport` here resolves against; the runtime loads it when the
		/// first extern is invoked, and a load failure surfaces at that call.
		/// </summary>
		const string pinvokeDll = "libgeobase.so";

		/// <summary>
		/// Runs once, before the first access to any static member of this class, so
		/// `GBInterop.EnsureInitialized` has completed before any wrapper or extern in this class
		/// executes.
		/// </summary>
		static GBDBInterop()
		{
			GBInterop.EnsureInitialized();
		}

		/// <summary>
		/// The filename arrives as a pre-encoded byte pointer, so the `CharSet` setting applies no
		/// string marshaling to it; the native side writes the new connection handle into the
		/// caller's `ref` variable.
		/// </summary>
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_open_v2(
			byte* _filename,
			[DeclareNativeType("sqlite3*")]	ref IntPtr handle,
			/* flags for the new connection */
			[DeclareNativeType("int")] DBOpenFlags flags,
			/* Name of VFS module to use */
			[DeclareNativeType("const char*")] IntPtr Zero,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// The callback delegate is marshaled to a function pointer that the runtime keeps alive
		/// only for the duration of this call; `err` is a `ref` pointer that the native side may
		/// fill with a message pointer.
		/// </summary>
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_exec(
			/* An open database */
			[DeclareNativeType("sqlite3*")]	IntPtr handle,
			/* SQL text to execute */
			byte* _sql,
			/* Callback function. */
			SL_ReturnResults res,
			/* 1st argument to callback */
			IntPtr unused,
			/* Error msg written here */
			[DeclareNativeType("char*")] ref IntPtr err,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Every extern ends with the same out pair: a `GBError` code and a pointer to a native
		/// message, reported separately from the `SL_Result` return value.
		/// </summary>
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_prepare(
			/* Database handle */
			[DeclareNativeType("sqlite3*")]
				IntPtr db,
			/* SQL statement, UTF-8 encoded */
			byte* _sql,
			/* Maximum length of zSql in bytes. */
			int nByte,
			/* OUT: Statement handle */
			[DeclareNativeType("sqlite3_stmt*")] ref IntPtr stmt,
			/* OUT: Pointer to unused portion of zSql */
			[DeclareNativeType("const char**")]
				IntPtr NotNeeded, 
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Index-based binders take the statement handle, a parameter index and the value, and
		/// return the native `SL_Result` unchanged.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_bind_int(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			int val,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_bind_int64(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			long val,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_bind_double(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			double val,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// The managed byte array is marshaled as a pointer to its elements for the duration of the
		/// call only; `len` is passed separately, so it need not equal `data.Length`.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_bind_blob(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			byte[] data,
			int len,
			IntPtr minus_1,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Text is not encoded here: `utf8val` is an unmanaged pointer the caller prepares and
		/// owns, with `n` forwarded unchanged.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_bind_text(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			[DeclareNativeType("const char*")] IntPtr utf8val,
			int n,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_bind_null(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Name-based binders mirror the index-based ones but identify the parameter by a
		/// null-terminated byte string instead of an index.
		/// </summary>
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_binds_blob(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			byte* _colname,
			byte[] data,
			int len,
			IntPtr minus_1,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_binds_int(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			byte* _colname,
			int val,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_binds_int64(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			byte* _colname,
			long val,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_binds_double(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			byte* _colname,
			double val,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_binds_text(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			byte* _colname,
			[DeclareNativeType("const char*")] IntPtr utf8val,
			int n,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern unsafe SL_Result _interop_gbdb_binds_null(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			byte* _colname,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Advances the statement; the `SL_Result` return is how callers tell a produced row from
		/// completion or failure.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_step(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_reset(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Returns a pointer into native memory, not a managed string; conversion and lifetime are
		/// left to the caller.
		/// </summary>
		[DllImport(pinvokeDll, CharSet = CharSet.Ansi)]
		static extern IntPtr _interop_gbdb_errmsg(
			[DeclareNativeType("sqlite3*")] IntPtr db,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern SL_Result _interop_gbdb_finalize(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Plain `int` return with no `SL_Result`, so only the error pair reports failure for this
		/// call.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern int _interop_gbdb_column_count(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern int _interop_gbdb_column_bytes(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Returns a raw pointer to column data; its length comes from `_interop_gbdb_column_bytes`
		/// for the same statement and column.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern IntPtr _interop_gbdb_column_blob(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Takes two extra byte arguments beyond the statement and column and returns an `int`;
		/// both bytes are passed through without interpretation here.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern int _interop_gbdb_column_traffic(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			byte time,
			byte timeTwo,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern IntPtr _interop_gbdb_column_name(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern SL_DataType _interop_gbdb_column_type(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int iCol,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern int _interop_gbdb_column_int(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Returns void and writes the 64-bit value through the `ref` argument, so the result lands
		/// directly in the caller's variable.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern void _interop_gbdb_column_int64(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			[DeclareNativeType("sqlite_int64")] ref long val,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern void _interop_gbdb_column_double(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			ref double value,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern IntPtr _interop_gbdb_column_text(
			[DeclareNativeType("sqlite3_stmt*")] IntPtr stmt,
			int col,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Unlike the statement calls, close returns a plain `int` rather than an `SL_Result`.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern int _interop_gbdb_close(
			[DeclareNativeType("sqlite3*")] IntPtr db,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		/// <summary>
		/// Like the column int64 read, the row id comes back through the `ref` argument rather than
		/// a return value.
		/// </summary>
		[DllImport(pinvokeDll)]
		static extern void _interop_gbdb_last_insert_rowid(
			[DeclareNativeType("sqlite3*")] IntPtr db,
			[DeclareNativeType("sqlite_int64")] ref long rowid,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);

		[DllImport(pinvokeDll)]
		static extern int _interop_gbdb_total_changes(
			[DeclareNativeType("sqlite3*")] IntPtr db,
			out GBError delegateError, out IntPtr delegateErrorMessage
		);
		#endregion
		#region wrappers
		#region Open Flags

		/// <summary>
		/// `HandleProcessCorruptedStateExceptions` lets the catch below observe access violations
		/// on .NET Framework, where such corrupted-state exceptions otherwise bypass managed catch
		/// blocks; the same attribute precedes each wrapper. Opens a connection and returns the
		/// native result code.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_open_v2(
			string filename,
			ref IntPtr handle,
			/* flags for the new connection */
			DBOpenFlags flags,
			/* Name of VFS module to use */
			IntPtr Zero
		)
		{
			// A stored library load failure is rethrown before any native call, so no extern is
			// attempted once loading has failed; this check sits outside the try and is not
			// converted.
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				// Appending `'\0'` before encoding gives the native side a terminator. Example:
				// "geo.db" is 6 characters, encoded as 6 bytes plus 1 terminator, 7 bytes in all.
				var utf8filename = Encoding.UTF8.GetBytes(filename+'\0');
				// Pins the array so the GC cannot move it while the native side reads through
				// `_filename`; the pointer is valid only inside this block.
				fixed (byte* _filename = utf8filename)
				{
					// The connection handle is written into the caller's `handle` variable by this
					// call, so it is already set when the error pair is examined.
					value = _interop_gbdb_open_v2(_filename, ref handle, flags, Zero, out delegateError, out delegateErrorMessage);
					// The native error pair is handed over before returning, so whatever
					// `HandleError` does with a reported error happens before the caller sees the
					// result code.
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				// Replaces the caught exception with a new one built from its message alone, so
				// the original exception object is not carried along.
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Execute
		/// <summary>
		/// Runs SQL text on an open connection, forwarding the callback, its argument and the
		/// error-message slot unchanged.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_exec(
			/* An open database */
			IntPtr handle,
			/* SQL text to execute */
			string sql,
			/* Callback function. */
			SL_ReturnResults res,
			/* 1st argument to callback */
			IntPtr unused,
			/* Error msg written here */
			ref IntPtr err
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				// The SQL is converted to null-terminated UTF-8 here, so callers pass an ordinary
				// .NET string.
				var utf8sql = Encoding.UTF8.GetBytes(sql + '\0');
				fixed (byte* _sql = utf8sql)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// `res` is invoked by native code only while this call is in progress;
					// `unused` is forwarded as the callback's first argument without being read
					// here.
					value = _interop_gbdb_exec(handle, _sql, res, unused, ref err, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Prepare
		/// <summary>
		/// Compiles SQL into a statement handle that the native side writes into the caller's
		/// `stmt` variable; `nByte` is passed through as given and is not derived from the encoded
		/// length.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_prepare(
			/* Database handle */
			IntPtr db,
			/* SQL statement, UTF-8 encoded */
			string sql,
			/* Maximum length of zSql in bytes. */
			int nByte,
			/* OUT: Statement handle */
			ref IntPtr stmt,
			/* OUT: Pointer to unused portion of zSql */
			IntPtr NotNeeded
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				// UTF-8 byte counts can exceed the character count. Example: "é" is 1 char but 2
				// bytes, so with the terminator the array is 3 bytes; a caller computing `nByte`
				// from `string.Length` would get 1.
				var utf8sql = Encoding.UTF8.GetBytes(sql + '\0');
				fixed (byte* _sql = utf8sql)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// `NotNeeded` is forwarded as a plain value, so no pointer to the unused tail
					// of the SQL is returned to the managed caller.
					value = _interop_gbdb_prepare(db, _sql, nByte, ref stmt, NotNeeded, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Bind
		/* Column index in 1-based inclusive */
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_bind_int(
			IntPtr stmt,
			int col,
			int val
		)
		{
			// Binds a 32-bit integer by index; no strings are involved, so this wrapper needs no
			// encoding and no `unsafe` block.
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_bind_int(stmt, col, val, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds a 64-bit integer by index with the same check, call, report and return order as
		/// the other binders.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_bind_int64(
			IntPtr stmt,
			int col,
			long val
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_bind_int64(stmt, col, val, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds a double by index; the value crosses the boundary as a plain blittable argument.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_bind_double(
			IntPtr stmt,
			int col,
			double val
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_bind_double(stmt, col, val, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds a blob by index; `data`, `len` and `minus_1` are forwarded unchanged, with no
		/// check here that `len` fits within the array.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_bind_blob(
			IntPtr stmt,
			int col,
			byte[] data,
			int len,
			IntPtr minus_1
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				// The array is pinned only while this call runs, so any use of the bytes by native
				// code after the call cannot rely on this managed array staying in place.
				value = _interop_gbdb_bind_blob(stmt, col, data, len, minus_1, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds text by index from a caller-supplied unmanaged UTF-8 pointer; this wrapper neither
		/// allocates nor frees that memory.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_bind_text(
			IntPtr stmt,
			int col,
			IntPtr utf8val,
			int n
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_bind_text(stmt, col, utf8val, n, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds SQL NULL to the indexed parameter; only the statement and the index are sent.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_bind_null(
			IntPtr stmt,
			int col
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_bind_null(stmt, col, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds a blob by parameter name; the name is UTF-8 encoded and pinned while the array is
		/// marshaled as in the index form.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_binds_blob(
			IntPtr stmt,
			string colname,
			byte[] data,
			int len,
			IntPtr minus_1
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				// The terminator is appended before encoding, so a name such as ":id" becomes 3
				// bytes plus 1, 4 bytes in all.
				var utf8colname = Encoding.UTF8.GetBytes(colname + '\0');
				fixed (byte* _colname = utf8colname)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					value = _interop_gbdb_binds_blob(stmt, _colname, data, len, minus_1, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds a 32-bit integer by parameter name, using the same name encoding and pinning as
		/// the other by-name binders.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_binds_int(
			IntPtr stmt,
			string colname,
			int val
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				var utf8colname = Encoding.UTF8.GetBytes(colname + '\0');
				fixed (byte* _colname = utf8colname)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					value = _interop_gbdb_binds_int(stmt, _colname, val, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds a 64-bit integer by parameter name.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_binds_int64(
			IntPtr stmt,
			string colname,
			long val
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				var utf8colname = Encoding.UTF8.GetBytes(colname + '\0');
				fixed (byte* _colname = utf8colname)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					value = _interop_gbdb_binds_int64(stmt, _colname, val, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds a double by parameter name.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_binds_double(
			IntPtr stmt,
			string colname,
			double val
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				var utf8colname = Encoding.UTF8.GetBytes(colname + '\0');
				fixed (byte* _colname = utf8colname)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					value = _interop_gbdb_binds_double(stmt, _colname, val, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds text by name: the name is encoded here, but the value must already be a UTF-8
		/// pointer prepared by the caller.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_binds_text(
			IntPtr stmt,
			string colname,
			IntPtr utf8val,
			int n
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				var utf8colname = Encoding.UTF8.GetBytes(colname + '\0');
				fixed (byte* _colname = utf8colname)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					value = _interop_gbdb_binds_text(stmt, _colname, utf8val, n, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Binds SQL NULL to the named parameter.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe SL_Result gbdb_binds_null(
			IntPtr stmt,
			string colname
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				var utf8colname = Encoding.UTF8.GetBytes(colname + '\0');
				fixed (byte* _colname = utf8colname)
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					value = _interop_gbdb_binds_null(stmt, _colname, out delegateError, out delegateErrorMessage);
					Error.HandleError(delegateError, delegateErrorMessage);
				}
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Step
		/// <summary>
		/// Executes one step of a prepared statement; column readers below operate on the row the
		/// step produced.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_step(
			IntPtr stmt
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_step(stmt, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Reset
		/// <summary>
		/// Resets a statement; nothing in this wrapper alters parameter bindings, so none of the
		/// bind calls are undone here.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_reset(
			IntPtr stmt
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_reset(stmt, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Errmsg
		/// <summary>
		/// Fetches the connection's message pointer; the returned `IntPtr` refers to native memory
		/// and is not released here.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr gbdb_errmsg(
			IntPtr db
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				IntPtr value = new IntPtr();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_errmsg(db, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Finalize
		/// <summary>
		/// Releases a statement handle; after this call the caller's `IntPtr` no longer refers to a
		/// usable statement.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_Result gbdb_finalize(
			IntPtr stmt
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				SL_Result value = SL_Result.OK;
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_finalize(stmt, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Column_count
		/// <summary>
		/// Returns the result column count; `new int()` is 0 and is overwritten by the native
		/// return value.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static int gbdb_column_count(
			IntPtr stmt
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				int value = new int();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_column_count(stmt, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Column_bytes
		/// <summary>
		/// Returns the byte length of a column value, the length needed to copy data from the
		/// pointer returned by `gbdb_column_blob`.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static int gbdb_column_bytes(
			IntPtr stmt,
			int col
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				int value = new int();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_column_bytes(stmt, col, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Column_blob
		/// <summary>
		/// Returns a native pointer to blob bytes; the caller copies it using the length from
		/// `gbdb_column_bytes`.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr gbdb_column_blob(
			IntPtr stmt,
			int col
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				IntPtr value = new IntPtr();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_column_blob(stmt, col, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Column_traffic
		/// <summary>
		/// Forwards the column index and both byte arguments and returns the native `int` result
		/// unchanged.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static int gbdb_column_traffic(
			IntPtr stmt,
			int col,
			byte time,
			byte timeTwo
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				int value = new int();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_column_traffic(stmt, col, time, timeTwo, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Column_name
		/// <summary>
		/// Returns a native pointer to the column's name; no managed string is created here.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr gbdb_column_name(
			IntPtr stmt,
			int col
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				IntPtr value = new IntPtr();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_column_name(stmt, col, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Column_type
		/// <summary>
		/// Reads the storage type of a column; `iCol` is the column index, named differently from
		/// the other readers.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static SL_DataType gbdb_column_type(
			IntPtr stmt,
			int iCol
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				// Starts from the enum's default value, which the native return always replaces
				// before it is returned.
				var value = new SL_DataType();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_column_type(stmt, iCol, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Column_int
		/// <summary>
		/// Reads a column as a 32-bit integer; `value` is declared at the call, unlike the other
		/// readers that pre-initialize it.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static int gbdb_column_int(
			IntPtr stmt,
			int col
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				GBError delegateError;
				IntPtr delegateErrorMessage;
				int value = _interop_gbdb_column_int(stmt, col, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// No return value: the 64-bit result is written into the caller's `val`, so callers must
		/// pass a variable to receive it.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void gbdb_column_int64(
			IntPtr stmt,
			int col,
			ref long val
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				GBError delegateError;
				IntPtr delegateErrorMessage;
				_interop_gbdb_column_int64(stmt, col, ref val, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Reads a double into the caller's `value` through the `ref` argument, matching the void
		/// native signature.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void gbdb_column_double(
			IntPtr stmt,
			int col,
			ref double value
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				GBError delegateError;
				IntPtr delegateErrorMessage;
				_interop_gbdb_column_double(stmt, col, ref value, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		/// <summary>
		/// Returns a native pointer to the column's text; converting it to a string and its
		/// lifetime are left to the caller.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr gbdb_column_text(
			IntPtr stmt,
			int col
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				IntPtr value = new IntPtr();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_column_text(stmt, col, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Close
		/// <summary>
		/// Closes a connection and returns the native `int` status after the error pair has been
		/// handed to `Error.HandleError`.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static int gbdb_close(
			IntPtr db
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				int value = new int();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_close(db, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Last_insert_rowid
		/// <summary>
		/// Writes the last inserted row id into the caller's `rowid`; the wrapper returns nothing
		/// itself.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void gbdb_last_insert_rowid(
			IntPtr db,
			ref long rowid
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				GBError delegateError;
				IntPtr delegateErrorMessage;
				_interop_gbdb_last_insert_rowid(db, ref rowid, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion


		#region Total_changes
		/// <summary>
		/// Returns the connection's total change count as an `int`, using the same check, call,
		/// report and return sequence as the wrappers above.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static int gbdb_total_changes(
			IntPtr db
		)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;

			try
			{
				int value = new int();
				GBError delegateError;
				IntPtr delegateErrorMessage;
				value = _interop_gbdb_total_changes(db, out delegateError, out delegateErrorMessage);
				Error.HandleError(delegateError, delegateErrorMessage);
				return value;
			}
			catch (System.AccessViolationException exc)
			{
				throw new AccessViolationException(exc.Message);
			}
			finally
			{
			}
		}
		#endregion

		#endregion

	}
}
