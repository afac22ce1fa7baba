namespace Zennetia.Navigation.Guidance
{
    /// <summary>The online (GeoStream) repository changed: built anew, gone, or its token went bad or good.</summary>
    public class GeoStreamRepositoryChangedEvent
    {
        public GeoStreamRepositoryChangedEvent(IGeoStreamRepository repository)
        {
            Repository = repository;
        }

        public IGeoStreamRepository Repository { get; }
    }
}
