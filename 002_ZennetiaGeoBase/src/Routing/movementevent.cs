/*
 * Base for movement events: subclasses build a Movement, and the serialized MovementType is read
 * through the overridable GetMovementType.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated, JSONSerializable, JSONSerializeVersionSpecific(VersionLessThan = "3.5", RemoveSuffix = "Event")]
    public abstract class MovementEvent : DrivingEvent
    {
        #region Members

        [Serialize, OptionalMember]
        private MovementType m_type;
        #endregion //Members

        public abstract Movement CreateMovement();


        /// <summary>
        /// Only 1 to 5 map to a word, each with a trailing space so it can be prefixed directly,
        /// e.g. Ordinal(2) gives "second "; anything else, including 0 or negatives, yields an
        /// empty string.
        /// </summary>
        public static string Ordinal(int ord)
        {
            switch (ord) {
                case 1:
                    return "first ";
                case 2:
                    return "second ";
                case 3:
                    return "third ";
                case 4:
                    return "fourth ";
                case 5:
                    return "fifth ";
                default:
                    return String.Empty;
            }
        }

        public virtual MovementType GetMovementType()
        {
            return m_type;
        }

        /// <summary>
        /// Delegates to the parameterless abstract overload, so subclasses implement only that one.
        /// </summary>
        public Movement CreateMovement(Directions dirs)
        {
            return CreateMovement();
        }

        #region Constructors

        protected MovementEvent() { }

        public MovementEvent(IntersectionDescription intr, Directions directions) : base(intr, directions) {}

        #endregion //Constructors


    }
}
