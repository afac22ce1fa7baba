/*
 * Platform kinds, with Unknown as 0 and so the default.
 */
namespace Zennetia.Navigation.AuthServices
{
    public enum Platform
    {
        Unknown,
        Reveal,
        Fleet
    }
}
