using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.JSON
{
	/// <summary>
	/// The answer to one GeoStream method call: its result, or the server's exception when the
	/// call failed.
	/// </summary>
	[JSONSerializable]
	[Unobfuscated]
	internal class JSONResponse
	{
		[Serialize]
		public Object result;
		[Serialize]
		public ServerExceptionInfo errorInfo;
		[Serialize]
		public int id;
	}
}
