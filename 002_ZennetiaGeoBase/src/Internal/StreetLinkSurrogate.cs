/*
 * Converts street links to and from their remote JSON form, taking the client version from the
 * owning formatter; writing tags the data as RemoteStreetLink, and reading builds a
 * RemoteStreetLink.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.GeoBase.Internal
{
    public class StreetLinkSurrogate : IJSONSerializationSurrogate
    {
        InternalJSONFormatter parent;

        public StreetLinkSurrogate(InternalJSONFormatter parent)
        {
            this.parent = parent;
        }

        public void Serialize(object obj, SerializationInfo info)
        {
            var input = (StreetLink)obj;

            // Readers of this data see RemoteStreetLink as its type, not StreetLink.
            info.SetType(typeof(RemoteStreetLink));
            var ctx = new StreamingContext(StreamingContextStates.Remoting, parent.ClientVersion);
            input.GetObjectData(info, ctx);
        }

        public object Deserialize(SerializationInfo info, Type expectedType)
        {
            RemoteStreetLink output = new RemoteStreetLink();
            // Clients older than the lat/lon array surrogate's minimum version are read with
            // optimizations disabled.
            bool disableOptimizations = parent.ClientVersion < new LatLonArraySurrogate().MinVersion;
            output.Deserialize(info, new StreamingContext(), disableOptimizations);
            return output;
        }

        public Version MinVersion { get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION;} }
    }
}
