/*
 * Link directions; Reference is zero and therefore the default.
 */
namespace Zennetia.Navigation.Junctions
{
    public enum LinkDirection
    {
        Reference = 0,
        NonReference,
        Bidirectional
    }
}
