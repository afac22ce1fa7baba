/*
 * Signature for building a map from an interactive map delegate.
 */
namespace Zennetia.Navigation.Mapping
{
    public delegate IMap MapFactory(InteractiveMapDelegate mapDelegate);
}
