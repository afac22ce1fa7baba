namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Simply wraps a Navigator. Created for the sake of testability, and fits in well with
    /// the ILocationSource type too.
    /// </summary>
    public interface INavigatorSource
    {
        /// <summary>
        /// Exposes the Navigator as a property.
        /// </summary>
        Navigator Navigator { get; }
    }
}
