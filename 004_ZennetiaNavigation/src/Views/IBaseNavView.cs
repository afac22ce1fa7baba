/*
 * Declares the shared contract of navigation views: appearing, appeared and disappearing hooks,
 * cleanup, layout with an optional orientation, and colour updates with an optional palette.
 */
using Zennetia.Navigation.Colors;

namespace Zennetia.Navigation.Views
{
    public interface IBaseNavView
    {
        IColorScheme ColorScheme { get; set; }

        void OnAppearing();

        void OnAppeared();

        void OnDisappearing();

        void CleanUp();

        void Layout();

        void Layout(bool isPortrait);

        void UpdateColors();

        void UpdateColors(IColorScheme palette);
    }
}
