/*
 * Values start at 1, so zero, the default, names no member.
 */
namespace Zennetia.Navigation.Mapping
{
    public enum AuthVersion
    {
        Version1_MD5 = 1,

        Version2_SHA512 = 2,
    }
}
