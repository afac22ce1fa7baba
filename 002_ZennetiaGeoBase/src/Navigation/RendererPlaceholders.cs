/*
 * Declares three empty public classes that have no members.
 */
namespace Zennetia.GeoBase.Navigation
{
    public class HorizonRenderer
    {
    }

    public class LabelBox
    {
    }

    public class TurnBox
    {
    }
}
