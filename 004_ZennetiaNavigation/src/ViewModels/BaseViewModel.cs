using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Locale;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notification, the current colour palette (kept
    /// in step with ColorPalette) and the locale that translated texts are bound to.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public const string CurrentPalettePropertyName = nameof(CurrentPalette);
        public const string LocalePropertyName = nameof(Locale);

        public event PropertyChangedEventHandler PropertyChanged;

        IColorScheme _currentPalette = ColorPalette.CurrentPalette;
        LocaleType _locale;

        public BaseViewModel()
        {
            _locale = Preferences.Get<LocaleType>(Preferences.LocaleType);
            // The handler keeps this view model alive as long as ColorPalette lives, as with any
            // page's palette subscription.
            ColorPalette.PaletteChanged += palette => CurrentPalette = palette;
        }

        public virtual IColorScheme CurrentPalette
        {
            get => _currentPalette;
            set => SetProperty(ref _currentPalette, value, CurrentPalettePropertyName);
        }

        /// <summary>Texts bound through UIHelper.BindText are translated again when this changes.</summary>
        public LocaleType Locale
        {
            get => _locale;
            set => SetProperty(ref _locale, value, LocalePropertyName);
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null, Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
