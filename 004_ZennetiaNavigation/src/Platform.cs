using Zennetia.Navigation.Locale;

namespace Zennetia.Navigation
{
    /// <summary>
    /// Static access to the platform and the translator the app was started with.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Set by Initialize. Before it, Translate returns the key and SetLocale does nothing, but
        /// the platform members throw NullReferenceException.
        /// </summary>
        static IPlatform _platform;
        static ITranslator _translator;

        public static void Initialize(IPlatform platform, ITranslator translator)
        {
            _platform = platform;
            _translator = translator;
        }

        /// <summary>
        /// Without a translator the key itself is shown.
        /// </summary>
        public static string Translate(string key) => _translator == null ? key : _translator.Translate(key);

        public static string Translate(string key, LocaleType locale) => _translator == null ? key : _translator.Translate(key, locale);

        public static void SetLocale(LocaleType locale)
        {
            if (_translator != null) _translator.Locale = locale;
        }

        public static string ResourcePath() => _platform.ResourcePath();

        public static string AuxillaryDataPath => _platform.AuxillaryDataPath;

        public static void SetStatusBarContentToLight() => _platform.SetStatusBarContentToLight();

        public static void SetStatusBarContentToDark() => _platform.SetStatusBarContentToDark();
    }
}
