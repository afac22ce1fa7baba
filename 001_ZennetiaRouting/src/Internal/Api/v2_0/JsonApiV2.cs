/*
 * Single JsonApi for version 2.0.0, whose converter resolves contracts through
 * TypeConverters.Instance; the private constructor leaves Instance as the only object.
 */
using System;
namespace Zennetia.Routing.Internal.Api.v2_0
{
    public class JsonApiV2 : JsonApi
    {
        public static JsonApiV2 Instance { get; } = new JsonApiV2();

        public override Version Version { get; } = new Version(2, 0, 0);

        private JsonApiV2()
        {
        }

        /// <summary>
        /// Expression-bodied, so every read builds a fresh converter and resolver instead of
        /// reusing one.
        /// </summary>
        public override JsonConverter JsonConverter =>
            new JsonConverter(
                new JsonContractResolver(
                    TypeConverters.Instance
                )
            );
    }
}
