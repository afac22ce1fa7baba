/*
 * Picks the TokenizedQuery subclass from the runtime type of the geocoder arguments. One-line
 * arguments build a query from the raw string. Structured arguments are first gathered into a
 * QueryComponentCollection. Any other argument type raises NotSupportedException.
 */
using System;

namespace Zennetia.GeoBase.Geocoding{
    internal static class TokenizedQueryFactory
    {
        public static TokenizedQuery Create(AutocompleteGeocoderBaseArgs args)
        {
            AutocompleteGeocoderArgs oneLineArgs = args as AutocompleteGeocoderArgs;
            if (oneLineArgs != null)
            {
                return new OneLineTokenizedQuery(oneLineArgs.Query, oneLineArgs.ExcludedResultTypes);
            }
            StructuredAutocompleteGeocoderArgs structuredArgs = args as StructuredAutocompleteGeocoderArgs;
            if (structuredArgs != null)
            {
                QueryComponentCollection components = new QueryComponentCollection(structuredArgs);
                return new StructuredTokenizedQuery(components, args.ExcludedResultTypes);
            }
            throw new NotSupportedException();
        }
    }
}
