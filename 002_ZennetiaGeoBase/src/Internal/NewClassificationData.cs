/*
 * Route class, radius and index count for a classification, as three ints.
 */
namespace Zennetia.GeoBase.Internal
{
    [MakeNativeStruct("routing/network/new_classification_data_gen.h", "NewClassificationData")]
    public struct NewClassificationData
    {
        public int RouteClass;
        public int Radius;
        public int NumIndexes;
    }
}
