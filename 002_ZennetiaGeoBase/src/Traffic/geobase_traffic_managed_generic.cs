/*
 * Two disposable wrappers around native historical traffic stores, one queried by TMC code and one
 * by link id and direction. Each constructor creates its native store and loads the given files,
 * by default every matching file in the current directory. Loading checks the license, opens each
 * file to check a four-character header and then hands its full path to the native loader. Queries
 * lock the instance and call Traffic.GetTrafficSourceLinkSpeed on the handle. UnmanagedSource
 * exposes that handle so Traffic can register it.
 */
using System;
using System.IO;
using System.Linq;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Traffic
{
	public class HistoricalTrafficSource : ITrafficSource, INativeTrafficSource
	{
		IntPtr native;
		bool disposed;

		public HistoricalTrafficSource() : this(Directory.GetFiles(".", "*.gbhb")) { }

		public HistoricalTrafficSource(params string[] files)
		{
			native = TrafficInterop.HistoricalTrafficCreate();
			ReloadData(files);
		}

		public string DataFiles
		{
			set
			{
				lock (this) {
					var fileGlobs = value.Split(Path.PathSeparator);

					var files = ArrayUtils.ConvertAll(fileGlobs, ExpandGlob);
					var files2 = ArrayUtils.Concat(files);

					ReloadData(files2);
				}
			}
		}

		void ReloadData(string[] files)
		{
			lock (this) {
				GeoBaseLicense.CheckCanUseTraffic();
				foreach (string datafile in files) {
					
					// Combine keeps an absolute path as is and puts a relative one under the
					// current directory.
					string fullpath = Path.GetFullPath(Path.Combine(".", datafile));

					using(var reader = new BinaryReader(File.OpenRead(fullpath))) {
						string header = new string(reader.ReadChars(4));

						// A file whose first four characters are "Geob" is rejected; any other
						// header is passed to the native loader. An exception stops the loop, and
						// files loaded before it stay loaded.
						if (header == "Geob")
						{
							throw new FormatException("Historical Traffic file " + fullpath + " is an unsupported format.");
						}

						reader.Close();
					}

					TrafficInterop.HistoricalTrafficLoadFile(native, fullpath);
				}
			}
		}

		/// <summary>
		/// Wildcards apply only to the file name part; an empty directory part means the current
		/// directory, and no match gives an empty array.
		/// </summary>
		string[] ExpandGlob(string fileGlob)
		{
			var dir = Path.GetDirectoryName(fileGlob);
			var i = new DirectoryInfo(string.IsNullOrEmpty(dir) ? "." : dir);
			var relevantFiles = i.GetFiles(Path.GetFileName(fileGlob));
			var files	      = ArrayUtils.ConvertAll(relevantFiles, info => info.FullName);
			return files;
		}

		/// <summary>
		/// The lock keeps a query from running during a reload on the same native handle.
		/// </summary>
		public TrafficInfo GetTrafficInfo(string tmc, DateTime time)
		{
			lock (this) {
				return Traffic.GetTrafficSourceLinkSpeed(native, new string[]{tmc}, time, null);
			}
		}

		public TrafficInfo GetTrafficInfo(string tmc, DateTime time, TimeZone timeZone)
		{
			lock (this) {
				return Traffic.GetTrafficSourceLinkSpeed(native, new string[]{tmc}, time, timeZone);
			}
		}

		public DateTime CreatedTime {get { return DateTime.MinValue;}}

		IntPtr INativeTrafficSource.UnmanagedSource { get{ return native;}}

		/// <summary>
		/// The flag makes the native delete happen only once across Dispose and the finalizer.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (!disposed)
			{
				TrafficInterop.HistoricalTrafficDelete(native);
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~HistoricalTrafficSource()
		{
			Dispose(false);
		}
	}

	class HistoricalLinkTrafficSource : IDisposable, ILinkTrafficSource, INativeTrafficSource
	{
		bool _disposed;
		readonly IntPtr _native;

		public DateTime CreatedTime { get { return DateTime.MinValue;} }

		IntPtr INativeTrafficSource.UnmanagedSource { get { return _native; } }

		/// <summary>
		/// Defaults to every .gbhlt file in the current directory.
		/// </summary>
		internal HistoricalLinkTrafficSource() : this(Directory.GetFiles(".", "*.gbhlt")) { }

		internal HistoricalLinkTrafficSource(params string[] files)
		{
			_native = TrafficInterop.LinkHistoricalTrafficCreate();
			ReloadData(files);
		}

		void ReloadData(string[] files)
		{
			lock (this)
			{
				GeoBaseLicense.CheckCanUseTraffic();
				foreach (string datafile in files)
				{
					string fullpath = Path.GetFullPath(Path.Combine(".", datafile));

					using(var reader = new BinaryReader(File.OpenRead(fullpath)))
					{
						string header = new string(reader.ReadChars(4));

						// Unlike the TMC source, this one accepts only files that start with
						// "gblt".
						if (header != "gblt")
						{
							throw new FormatException("Historical Link Traffic file " + fullpath + " is an unsupported format.");
						}

						reader.Close();
					}

					TrafficInterop.LinkHistoricalTrafficLoadFile(_native, fullpath);
				}
			}
		}

		~HistoricalLinkTrafficSource()
		{
			Dispose(false);
		}

		void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// Deleting under the lock stops the native store from being freed while a query
				// holds it.
				lock (this)
					TrafficInterop.LinkHistoricalTrafficDelete(_native);
				_disposed = true;
			}
		}

		public TrafficInfo GetTrafficInfo(ulong linkId, TrafficDirectionType direction, DateTime time)
		{
			lock (this)
				return Traffic.GetTrafficSourceLinkSpeed(_native, linkId, direction, time, null);
		}

		public TrafficInfo GetTrafficInfo(ulong linkId, TrafficDirectionType direction, DateTime time, TimeZone timezone)
		{
			lock (this)
				return Traffic.GetTrafficSourceLinkSpeed(_native, linkId, direction, time, timezone);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
