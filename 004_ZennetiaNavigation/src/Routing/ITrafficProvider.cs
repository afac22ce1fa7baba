/*
 * Creates traffic sources asynchronously and returns them together as an array.
 */
using System.Threading.Tasks;
using Zennetia.GeoBase.Traffic;

namespace Zennetia.Navigation.Routing
{
    public interface ITrafficProvider
    {
        /// <summary>
        /// Instantiates all ITrafficSource
        /// </summary>
        Task<ITrafficSource[]> GetTrafficSources();
    }
}
