namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using Zennetia.Routing.Internal.Json;

    /// <summary>
    /// Base converter for <typeparamref name="T"/> with a type inferer
    /// </summary>
    /// <typeparam name="T">The type for which this converter works with</typeparam>
    public abstract class TypeInfererConverter<T> : BaseConverter<T>, ITypeInferer
    {
        /// <summary>
        /// Gets a <see cref="TypeInfererDelegate"/> to determine if the particular <see cref="JObject"/> is convertable by this converter
        /// </summary>
        public abstract TypeInfererDelegate TypeInferer { get; }
    }
}
