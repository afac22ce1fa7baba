/*
 * Login outcome; Succeeded is 0, so a default value reads as success.
 */
namespace Zennetia.Navigation.AuthServices
{
    public enum LoginResultType
    {
        Succeeded,
        Failed,
        Cancelled
    }
}
