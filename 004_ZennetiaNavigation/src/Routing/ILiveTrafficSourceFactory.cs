/*
 * Builds traffic sources from XML data and can return several for one input.
 */
using Zennetia.GeoBase.Traffic;

namespace Zennetia.Navigation.Routing
{
    public interface ILiveTrafficSourceFactory
    {
        ITrafficSource[] CreateTrafficSource(string xmlData);
    }
}
