using System;

namespace Zennetia.GeoBase.GeoStream
{
	/// <summary>A GeoStream request that was given up; handlers do not retry it on another server.</summary>
	public class GeoStreamRequestAbortedException : Exception
	{
		public GeoStreamRequestAbortedException()
			: base("The GeoStream request was aborted.")
		{
		}
	}

	/// <summary>A remote procedure call that GeoStream answered with an error.</summary>
	public class GeoStreamRPCException : Exception
	{
		public GeoStreamRPCException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
