/*
 * Names the three toast kinds, using lowercase members: success, error and warning.
 */
namespace Zennetia.Navigation.Types
{
    public enum ToastType
    {
        success,
        error,
        warning
    }
}
