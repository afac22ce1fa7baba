using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// The general settings: the app's language, night mode and distance units. Each row opens a
    /// selector page; the value chosen there is stored at once.
    /// </summary>
    internal class DriverSettings : SettingsPanel
    {
        const string LanguageKey = "settings/driver/language";
        const string NightModeKey = "settings/driver/night_mode";
        const string UnitsKey = "settings/driver/units";

        readonly BasePage _page;

        public DriverSettings(SettingsViewModel settings, INightModeDetector nightModeDetector, IPreferenceService preferenceService,
            IEventBus eventBus, ITranslator translator, BasePage page, IPlatform platform, IInvoker mainThreadInvoker)
            : base(settings)
        {
            _page = page;
            var language = new SettingSingleSelector<LocaleType>(LanguageKey, settings, nameof(settings.LocaleType), null,
                "Settings.GeneralSettings.Language");
            // The page and the pages under it show their texts in the new language.
            language.ValueChanged += (oldLocale, newLocale) => _page.OnLocaleChanged(newLocale);

            Content = new StackLayout
            {
                Padding = 0,
                Spacing = UISizeManager.ScaledY(14),
                Children =
                {
                    language,
                    new SettingSingleSelector<NightMode>(NightModeKey, settings, nameof(settings.NightMode), null,
                        "Settings.GeneralSettings.NightMode"),
                    new SettingSingleSelector<NavUnits>(UnitsKey, settings, nameof(settings.NavUnitSystem), null,
                        "Settings.GeneralSettings.Units"),
                }
            };
        }

        /// <summary>Opens the language selector.</summary>
        public void LocaleType()
        {
            App.PushPage(SelectorPage<LocaleType>.CreateSelector(_settings, LanguageKey, _settings.LocaleType, locale =>
            {
                _settings.LocaleType = locale;
                _page.OnLocaleChanged(locale);
            }));
        }

        /// <summary>Opens the night mode selector.</summary>
        public void NightMode()
        {
            App.PushPage(SelectorPage<NightMode>.CreateSelector(_settings, NightModeKey, _settings.NightMode,
                mode => _settings.NightMode = mode));
        }

        /// <summary>Opens the distance units selector.</summary>
        public void NavUnitsSystem()
        {
            App.PushPage(SelectorPage<NavUnits>.CreateSelector(_settings, UnitsKey, _settings.NavUnitSystem,
                units => _settings.NavUnitSystem = units));
        }
    }
}
