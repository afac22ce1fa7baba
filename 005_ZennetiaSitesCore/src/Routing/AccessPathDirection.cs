/*
 * Internal flag telling whether an access path is an approach or a departure.
 */
namespace Zennetia.Sites.Core.Routing
{
    internal enum AccessPathDirection
    {
        Approach,
        Departure
    }
}
