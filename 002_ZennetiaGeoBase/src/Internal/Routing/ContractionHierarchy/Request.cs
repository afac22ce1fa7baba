using System;
using System.IO;
using System.Text;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	/// <summary>
	/// A request to the contraction-hierarchy path service: the JSON it sends and what it does
	/// with the reply.
	/// </summary>
	[Unobfuscated]
	internal abstract class Request
	{
		/// <summary>Milliseconds to wait for the reply; negative for the client's own timeout.</summary>
		public int Timeout = -1;

		/// <summary>The request body.</summary>
		internal abstract JSONObject ToJson();

		/// <summary>Reads the reply; called once, before the stream is disposed.</summary>
		internal abstract void ProcessResponseStream(ResponseStream response);

		/// <summary>The whole reply as a JSON object.</summary>
		protected static JSONObject ReadJson(ResponseStream response)
		{
			using (var reader = new StreamReader(response, Encoding.UTF8, true, 4096, true))
			{
				return new JSONObject(reader.ReadToEnd());
			}
		}
	}
}
