/*
 * Regions start at 1, so a default Region of 0 matches no named member.
 */
namespace Zennetia.Navigation.AuthServices
{
    public enum Region
    {
        US = 1,
        EU = 2
    }
}
