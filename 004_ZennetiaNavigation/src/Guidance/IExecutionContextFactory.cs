using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Guidance
{
    public interface IExecutionContextFactory
    {
        /// <summary>
        /// IExecutionContext here resolves to the Zennetia.GeoBase.Navigation type through the using
        /// directive.
        /// </summary>
        IExecutionContext CreateContext();
    }
}
