/*
 * Describes API version 0.1.0 through one shared instance, since the constructor is private.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;

    public class JsonApiV0 : JsonApi
    {
        public override Version Version { get; } = new Version(0, 1, 0);

        private JsonApiV0()
        {
        }

        /// <summary>
        /// Each read of this property builds a new converter and contract resolver; nothing is
        /// cached between reads.
        /// </summary>
        public override JsonConverter JsonConverter =>
            new JsonConverter(new JsonContractResolver());

        protected override string UrlVersionString => GetVersionString();

        public static JsonApiV0 Instance { get; } = new JsonApiV0();
    }
}
