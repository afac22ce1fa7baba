/*
 * Declares two parameterless exception types that derive from GeoStreamRequestAbortedException, so
 * any catch of that base type also catches them.
 */
namespace Zennetia.GeoBase.GeoStream
{
    using JSON;
    using Internal;

    internal class GeoStreamRequestTimeOutException : GeoStreamRequestAbortedException
    {
        public GeoStreamRequestTimeOutException()
        {
        }
    }

    internal class GeoStreamRequestCancellationException : GeoStreamRequestAbortedException
    {
        public GeoStreamRequestCancellationException()
        {
        }
    }
}
