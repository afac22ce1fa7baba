/*
 * The same JSON type-test predicate contract, declared separately for this API version.
 */
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v2_0
{
	public delegate bool TypeInfererDelegate(JObject json);

	public interface ITypeInferer
	{
		TypeInfererDelegate TypeInferer { get; }
	}
}
