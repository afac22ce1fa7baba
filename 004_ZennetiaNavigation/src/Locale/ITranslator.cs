/*
 * Translates a key using the current Locale or an explicitly given one.
 */
namespace Zennetia.Navigation.Locale
{
    public interface ITranslator
    {
        string Translate(string key);

        string Translate(string key, LocaleType locale);

        LocaleType Locale { set; get; }
    }
}
