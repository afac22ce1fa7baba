using System;
using System.IO;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A read-only stream over a GBFS file: a file the native library reads, either by its path
	/// (a GBFS name and a file in it) or as a file of a repository.
	/// </summary>
	internal class GBFSStream : Stream
	{
		IGBFSStreamProvider _provider;

		/// <summary>
		/// Opens the file <paramref name="filename"/> of the GBFS <paramref name="gbfsname"/>.
		/// </summary>
		public GBFSStream(string gbfsname, string filename)
			: this(new NativeFile(GBInterop.GBFS_Open(Path.Combine(gbfsname, filename)), null))
		{
		}

		/// <summary>
		/// Opens the file <paramref name="filename"/> of a repository.
		/// </summary>
		internal GBFSStream(SimpleRepository repository, string filename)
			: this(new NativeFile(RepositoryInterop.ReposGetFileReader(repository.Native, filename), repository))
		{
		}

		internal GBFSStream(IGBFSStreamProvider provider)
		{
			_provider = provider;
		}

		public static bool Exists(string gbfsname, string filename)
		{
			return GBInterop.GBFS_FileExists(Path.Combine(gbfsname, filename)) != 0;
		}

		public override bool CanRead { get { return _provider != null && _provider.IsValid; } }
		public override bool CanSeek { get { return CanRead; } }
		public override bool CanWrite { get { return false; } }

		public override long Length
		{
			get
			{
				uint position = Provider.Tell();
				Provider.Seek(0, (int)SeekOrigin.End);
				uint length = Provider.Tell();
				Provider.Seek(position, (int)SeekOrigin.Begin);
				return length;
			}
		}

		public override long Position
		{
			get { return Provider.Tell(); }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");
			if (count == 0)
				return 0;
			fixed (byte* data = &buffer[offset])
				return (int)Provider.Read((IntPtr)data, (uint)count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			// From the current position or the end, a negative offset travels as its 32-bit pattern.
			Provider.Seek(unchecked((uint)offset), (int)origin);
			return Provider.Tell();
		}

		public override void Flush()
		{
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("GBFS streams are read-only.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("GBFS streams are read-only.");
		}

		IGBFSStreamProvider Provider
		{
			get
			{
				if (_provider == null)
					throw new ObjectDisposedException("GBFSStream");
				return _provider;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (_provider != null)
			{
				_provider.Close();
				_provider = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// A native GBFS file handle; a repository's file goes back to its repository when closed.
		/// </summary>
		class NativeFile : IGBFSStreamProvider
		{
			IntPtr _handle;
			readonly SimpleRepository _repository;

			internal NativeFile(IntPtr handle, SimpleRepository repository)
			{
				_handle = handle;
				_repository = repository;
			}

			public bool IsValid { get { return _handle != IntPtr.Zero; } }

			public void Seek(uint amount, int from)
			{
				GBInterop.GBFS_Seek(_handle, amount, from);
			}

			public uint Tell()
			{
				return GBInterop.GBFS_Tell(_handle);
			}

			public uint Read(IntPtr data, uint bytes)
			{
				return GBInterop.GBFS_Read(_handle, data, bytes);
			}

			public void Close()
			{
				if (_handle == IntPtr.Zero)
					return;
				if (_repository != null)
					RepositoryInterop.ReposFreeFileReader(_repository.Native, _handle);
				else
					GBInterop.GBFS_Close(_handle);
				_handle = IntPtr.Zero;
			}
		}
	}
}
