namespace Zennetia.Navigation.Mapping
{
    /// <summary>Watches the map's resource downloads (the data task monitor).</summary>
    public interface IMapResourceMonitor : IDataTaskMonitor
    {
    }
}
