/*
 * Supplies a map centre as a LatLon and writes an image to a path.
 */
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Feedback
{
    public interface IMapInformation
    {
        LatLon GetCenter();
        void GenerateImage(string path);
    }
}
