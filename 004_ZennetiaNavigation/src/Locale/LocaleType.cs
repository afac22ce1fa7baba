/*
 * Lists supported locales, each with a Description attribute whose text is type/language/ followed
 * by the member's name.
 */
namespace Zennetia.Navigation.Locale
{
    /// <summary>
    /// Values are implicit, running from en_US at zero to test_Lang at eleven. en_US is therefore
    /// the default, and inserting a member shifts the numbers of those after it.
    /// </summary>
    public enum LocaleType
    {
        [System.ComponentModel.Description("type/language/en_US")]
        en_US, // America

        [System.ComponentModel.Description("type/language/en_GB")]
        en_GB,

        [System.ComponentModel.Description("type/language/es_ES")]
        es_ES, // Spain

        [System.ComponentModel.Description("type/language/es_MX")]
        es_MX,

        [System.ComponentModel.Description("type/language/de_DE")]
        de_DE,

        [System.ComponentModel.Description("type/language/fr_FR")]
        fr_FR, // France

        [System.ComponentModel.Description("type/language/pt_BR")]
        pt_BR, // Brazil

        [System.ComponentModel.Description("type/language/it_IT")]
        it_IT, // Italy

        [System.ComponentModel.Description("type/language/nl_NL")]
        nl_NL,

        [System.ComponentModel.Description("type/language/pl_PL")]
        pl_PL,

        [System.ComponentModel.Description("type/language/pt_PT")]
        pt_PT,

        [System.ComponentModel.Description("type/language/test_Lang")]
        test_Lang,
    }
}
