/*
 * Takes a value as object and returns its display string.
 */
namespace Zennetia.Navigation.Helpers
{
    public interface ITimeSpanFormatter
    {
        string Format(object value);
    }
}
