using System.IO;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// The reply of the path service, read by the request; disposing it releases the connection
	/// or file behind it.
	/// </summary>
	[Unobfuscated]
	internal class ResponseStream : Stream
	{
		readonly Stream _inner;

		/// <summary>
		/// Takes ownership of inner: disposing this stream disposes it.
		/// </summary>
		internal ResponseStream(Stream inner)
		{
			_inner = inner;
		}

		public override bool CanRead { get { return _inner.CanRead; } }
		/// <summary>
		/// Forward-only: Length, Position and Seek throw.
		/// </summary>
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new System.NotSupportedException(); } }
		public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
		/// <summary>
		/// A no-op, since nothing can be written.
		/// </summary>
		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) { return _inner.Read(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
		public override void SetLength(long value) { throw new System.NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new System.NotSupportedException(); }

		protected override void Dispose(bool disposing)
		{
			// inner is closed only on an explicit Dispose, not from a finalizer.
			if (disposing)
				_inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
