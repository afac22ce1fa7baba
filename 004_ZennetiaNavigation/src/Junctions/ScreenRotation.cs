/*
 * Two screen orientations; Landscape is zero and the default.
 */
namespace Zennetia.Navigation.Junctions
{
    public enum ScreenRotation
    {
        Landscape = 0,

        Portrait
    }
}
