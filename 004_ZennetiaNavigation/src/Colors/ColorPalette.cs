using System;
using Xamarin.Forms;

namespace Zennetia.Navigation.Colors
{
    /// <summary>
    /// The colour scheme in use: the day palette until SetMode switches to night and back.
    /// </summary>
    public static class ColorPalette
    {
        static readonly Palette _day = new Palette(NightMode.Day);
        static readonly Palette _night = new Palette(NightMode.Night);

        /// <summary>Raised with the new scheme after each switch.</summary>
        public static event Action<IColorScheme> PaletteChanged;

        public static IColorScheme CurrentPalette { get; private set; } = _day;

        public static NightMode CurrentMode { get; private set; } = NightMode.Day;

        public static Color DarkText => CurrentPalette.DarkText;

        /// <summary>Switches to the palette of the mode (Day or Night; Auto is resolved by the detector).</summary>
        public static void SetMode(NightMode mode)
        {
            if (mode == NightMode.Auto || mode == CurrentMode) return;
            CurrentMode = mode;
            CurrentPalette = mode == NightMode.Night ? _night : _day;
            PaletteChanged?.Invoke(CurrentPalette);
        }
    }
}
