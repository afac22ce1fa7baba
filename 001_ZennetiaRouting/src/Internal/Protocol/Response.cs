/*
 * A protocol reply pairing a Guid string with a payload, with value equality and hashing over
 * both.
 */
namespace Zennetia.Routing.Internal.Protocol
{
    public class Response
    {
        public Response(string guid, object payload)
        {
            Guid = guid;
            Payload = payload;
        }

        public string Guid { get; private set; }
        public object Payload { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((Response)obj);
        }

        /// <summary>
        /// Equal when the Guid strings match by value and the payloads are equal under
        /// object.Equals, which compares by reference for payload types that do not override it.
        /// </summary>
        public bool Equals(Response obj)
        {
            if (obj == null)
            {
                return false;
            }

            return
                Equals(Guid, obj.Guid) &&
                Equals(Payload, obj.Payload);
        }

        public override int GetHashCode() =>
            HashUtils.CombineHashCodes(
                HashUtils.GetHashCode(Guid),
                HashUtils.GetHashCode(Payload)
            );
    }
}
