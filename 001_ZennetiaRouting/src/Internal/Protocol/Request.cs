/*
 * A protocol message naming a routing procedure and carrying any payload, identified by a Guid
 * string. New requests get a fresh Guid, while the copy constructor keeps another request's Guid
 * and procedure with a new payload; equality and hashing cover all three.
 */
namespace Zennetia.Routing.Internal.Protocol
{
    using System;

    public class Request
    {
        /// <summary>
        /// Each call draws a new random Guid, so two requests built this way practically never
        /// compare equal.
        /// </summary>
        public Request(RoutingProcedure remoteProcedure, object payload) :
            this(System.Guid.NewGuid().ToString(), remoteProcedure, payload)
        { }

        /// <summary>
        /// Keeps the other request's identity and procedure; only the payload changes.
        /// </summary>
        public Request(Request other, object payload) :
            this(other.Guid, other.RemoteProcedure, payload)
        { }

        internal Request(string guid, RoutingProcedure remoteProcedure, object payload)
        {
            Guid = guid;
            RemoteProcedure = remoteProcedure;
            Payload = payload;
        }

        public string Guid { get; private set; }
        public RoutingProcedure RemoteProcedure { get; private set; }
        public object Payload { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((Request)obj);
        }

        public bool Equals(Request obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Payloads are compared with object.Equals, so a payload type without value equality
            // compares by reference.
            return
                Equals(Guid, obj.Guid) &&
                Equals(RemoteProcedure, obj.RemoteProcedure) &&
                Equals(Payload, obj.Payload);
        }

        public override int GetHashCode() =>
            HashUtils.CombineHashCodes(
                HashUtils.GetHashCode(Guid),
                HashUtils.GetHashCode(RemoteProcedure),
                HashUtils.GetHashCode(Payload)
            );

        /// <summary>
        /// Renders as "Guid: &lt;guid&gt;, RemoteProcedure: &lt;procedure&gt;, Payload:
        /// &lt;payload&gt;".
        /// </summary>
        public override string ToString() =>
            $"{nameof(Guid)}: {Guid}, " +
            $"{nameof(RemoteProcedure)}: {RemoteProcedure}, " +
            $"{nameof(Payload)}: {Payload}";
    }
}
