/*
 * A named, cancellable asynchronous search. SearchAsync takes arguments and a CancellationToken
 * and returns a Task of LocationSearchOperationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.InternalAPI.Searching;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation.LocationSearch
{
    public interface ILocationSearchOperation
    {
        string Name { get; }

        Task<LocationSearchOperationResult> SearchAsync(LocationSearchArgs arguments, CancellationToken cancelToken);
    }
}
