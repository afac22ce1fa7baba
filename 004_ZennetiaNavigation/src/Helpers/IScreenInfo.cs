/*
 * Reports screen size and orientation through three read-only flags.
 */
namespace Zennetia.Navigation.Helpers
{
    public interface IScreenInfo
    {
        bool IsSmallScreen { get; }

        bool IsLandscape { get; }

        bool IsPortrait { get; }
    }
}
