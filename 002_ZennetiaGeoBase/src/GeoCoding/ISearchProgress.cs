/*
 * Search cost tracking: a reset, a read-only frontier cost and a settable ceiling per operation.
 */
namespace Zennetia.GeoBase.Geocoding
{
    interface ISearchProgress
    {
        void Reset();
        int  FrontierCost   { get; }
        int  MaxOperationCost { get; set; }
    }
}
