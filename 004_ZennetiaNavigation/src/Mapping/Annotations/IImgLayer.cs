/*
 * A map layer for an image placed at a location and turned to a bearing.
 */
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Mapping.Annotations
{
    public interface IImgLayer : IMapLayer
    {
        void Update(LatLon location, double bearing);
    }
}
