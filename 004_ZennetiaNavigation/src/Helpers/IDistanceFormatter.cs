/*
 * Takes the value as object, so any type compiles; the result is a display string.
 */
namespace Zennetia.Navigation.Helpers
{
    public interface IDistanceFormatter
    {
        string Format(object value);
    }
}
