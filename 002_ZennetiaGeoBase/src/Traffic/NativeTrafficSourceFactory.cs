/*
 * Turns any supported traffic source into an INativeTrafficSource: a source that is already native
 * is returned as is, and batch, per-request and per-link sources are wrapped in matching adapters;
 * any other type ends in a TrafficException.
 */
using System;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.IO;

namespace Zennetia.GeoBase.Traffic
{
    class NativeTrafficSourceFactory
    {
        public static INativeTrafficSource CreateNativeSource(IGenericTrafficSource source)
        {
            // The checks run in this order, so a source that implements several of these
            // interfaces takes the first match.
            if (source is INativeTrafficSource)
                return source as INativeTrafficSource;

            if (source is IBatchTrafficSource)
                return new BatchTrafficSourceWrapper(source as IBatchTrafficSource);

            if (source is ITrafficSource)
                return new TrafficSourceWrapper(source as ITrafficSource);

            if (source is ILinkTrafficSource)
                return new LinkTrafficSourceWrapper(source as ILinkTrafficSource);

            throw new Exceptions.TrafficException(
                String.Format("Unknown traffic source type {0}", source.GetType()));
        }
    }
}
