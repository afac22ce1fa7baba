/*
 * Aspect ratio choices numbered 0 to 4 in listed order.
 */
namespace Zennetia.Navigation.Junctions
{
    public enum AspectRatio
    {
        ASPECT_RATIO_3x4 = 0,

        ASPECT_RATIO_3x5,
        
        ASPECT_RATIO_4x3,
        
        ASPECT_RATIO_5x3,
        
        ASPECT_RATIO_16x9,       
    }
}
