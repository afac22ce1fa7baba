/*
 * Reports a default night mode and an optional current one, lets callers set the mode, and raises
 * OnModeChanged.
 */
using System;
using LanguageExt;

namespace Zennetia.Navigation.Helpers
{
    public interface INightModeDetector
    {
        NightMode DefaultMode { get; }

        Option<NightMode> CurrentMode { get; }

        NightMode GetMode();

        void SetMode(NightMode mode);

        event Action<NightMode> OnModeChanged;
    }
}
