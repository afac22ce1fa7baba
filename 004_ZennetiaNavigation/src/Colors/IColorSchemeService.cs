/*
 * Exposes the current color scheme, raises property-change notifications, and updates itself for a
 * night mode.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Colors
{
    public interface IColorSchemeService : INotifyPropertyChanged
    {
        IColorScheme CurrentScheme { get; }

        void Update(NightMode nightMode);
    }
}
