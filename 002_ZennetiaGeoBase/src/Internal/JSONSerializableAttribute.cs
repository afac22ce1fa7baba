namespace Zennetia.GeoBase.Internal
{
    using System;

    /// <summary>
    /// Parameters and what they do:
    /// DeserializeStage - When to deserialize this class during a full data load.
    /// UseAssembly - Assembly of class. This tells the IDeserializer that we should ignore any classes of same name from other assemblies.
    /// SerializeAs - name to serialize this class as. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    [Unobfuscated]
    public class JSONSerializableAttribute : System.Attribute
    {
        /// <summary>
        /// Full is the default stage, so a class is deserialized during a full load unless the
        /// attribute sets another stage.
        /// </summary>
        public JSONSerializableAttribute()
        {
            DeserializeStage = JSONDeserializeStage.Full;
        }

        public string SerializeAs { get; set; }

        public JSONDeserializeStage DeserializeStage { get; set; }

        /// <summary>
        /// Mark class as needing a specific assembly name.
        /// </summary>
        public string UseAssembly { get; set; }
    }
}
