using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
#if INTERNAL_SERIALIZATION
    internal
#else
	public
#endif
    abstract class TypeInfererConverter<T> : BaseConverter<T>, ITypeInferer
    {
        public abstract TypeInfererDelegate TypeInferer { get; }
    }
}
