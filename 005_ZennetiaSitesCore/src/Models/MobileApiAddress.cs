using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// Address as the mobile API sends it, read by MobileApiAddressConverter; it has the fields
	/// and JSON names of Address.
	/// </summary>
	public class MobileApiAddress : Address
	{
		[JsonConstructor]
		public MobileApiAddress(IAddress source = null)
			: base(source)
		{
		}
	}
}
