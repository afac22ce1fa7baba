/*
 * Two header content types: UrlEncoded, which is 0 and the default, and Json.
 */
namespace Zennetia.Navigation.AuthServices
{
    public enum HeaderContentType
    {
        UrlEncoded,
        Json
    }
}
