/*
 * Wraps a numeric link identifier as a value type whose equality and hash come only from LinkId.
 */
namespace Zennetia.Routing
{
    public struct Link
    {
        public Link(ulong linkId) : this()
        {
            LinkId = linkId;
        }
        public ulong LinkId { get; private set; }

        public override bool Equals(object obj)
        {
            // A null or a boxed value of another type is unequal.
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((Link)obj);
        }

        public bool Equals(Link obj)
        {
            return LinkId == obj.LinkId;
        }

        public override int GetHashCode()
        {
            return LinkId.GetHashCode();
        }
    }
}
