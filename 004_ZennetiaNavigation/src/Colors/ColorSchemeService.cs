using System.ComponentModel;

namespace Zennetia.Navigation.Colors
{
    /// <summary>The colour scheme in use: the palette of the current night mode, following its changes.</summary>
    public class ColorSchemeService : IColorSchemeService
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ColorSchemeService()
        {
            ColorPalette.PaletteChanged += palette => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentScheme)));
        }

        public IColorScheme CurrentScheme => ColorPalette.CurrentPalette;

        public void Update(NightMode nightMode) => ColorPalette.SetMode(nightMode);
    }
}
