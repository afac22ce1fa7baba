using System;
using System.IO;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// An empty temporary file that is deleted at the end of a using block.
	/// </summary>
	internal sealed class TempFile : IDisposable
	{
		public TempFile()
		{
			FileName = Path.GetTempFileName();
		}

		public string FileName { get; private set; }

		public void Dispose()
		{
			if (File.Exists(FileName))
				File.Delete(FileName);
		}
	}
}
