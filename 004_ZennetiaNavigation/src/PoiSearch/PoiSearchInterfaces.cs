using System;

namespace Zennetia.Navigation.PoiSearch
{
    /// <summary>One POI search: its sub-searches, one per POI type.</summary>
    public interface IPoiSearcher : IDisposable
    {
        void StartSearch();

        void StopSearch();
    }

    /// <summary>Runs the POI searches asked for on the event bus and posts their results.</summary>
    public interface IPoiSearchManager : IDisposable
    {
        void Process(PoiSearchRequest poiSearchRequest);

        void Process(CancelPoiSearchRequest cancelPoiSearchRequest);
    }
}
