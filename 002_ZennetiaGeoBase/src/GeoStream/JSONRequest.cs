using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.JSON
{
	/// <summary>
	/// One GeoStream method call as it goes over the wire: the method name, its arguments, the
	/// call id and the data sets the server should answer from.
	/// </summary>
	[JSONSerializable]
	[Unobfuscated]
	internal class JSONRequest
	{
		[Serialize]
		public string method;
		[Serialize("params")]
		public Object[] args;
		[Serialize]
		public int id;
		[Serialize]
		public string[] datasets;

		public JSONRequest()
		{
		}

		public JSONRequest(string method, Object[] args, int id)
		{
			this.method = method;
			this.args = args;
			this.id = id;
		}
	}
}
