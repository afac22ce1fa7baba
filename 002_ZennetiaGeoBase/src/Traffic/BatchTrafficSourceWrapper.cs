/*
 * Adapts an IBatchTrafficSource to ManagedTrafficSourceWrapper by handing each whole traffic
 * request to the inner source in a single call.
 */
namespace Zennetia.GeoBase.Traffic
{
    internal class BatchTrafficSourceWrapper : ManagedTrafficSourceWrapper
    {
        private readonly IBatchTrafficSource source;

        public BatchTrafficSourceWrapper(IBatchTrafficSource innerSource)
        {
            this.source = innerSource;
        }

        protected override void GetTraffic(ITrafficRequest request)
        {
            source.GetTraffic(request);
        }
    }
}
