/*
 * Initializes the map library with a platform context object and an access token.
 */
namespace Zennetia.Navigation.Mapping
{
    public interface IMapboxInitializer
    {
        void Initialize(object context, string accessToken);
    }
}
