/*
 * Severity of a navigram message: either default or severe.
 */
namespace Zennetia.Navigation.Messaging
{
    public enum NavigramLevel
    {
        Default,
        Severe
    }
}
