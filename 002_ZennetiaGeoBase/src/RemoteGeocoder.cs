/*
 * Sends geocoding and reverse geocoding requests to the remote Geocoder.ashx handler through a
 * GeoStreamRepository and turns the untyped replies into typed results. Single calls use Invoke
 * with a remote method name and positional arguments. Bulk calls use InvokeMultiCall and wrap each
 * sub-result in a BulkResponse through a conversion lambda. Array replies are copied into
 * GeocodeAddress arrays. GeoCodeResultToGeoCodeAddresses turns a null or empty reply into an empty
 * array, while the direct-copy overloads read data.Length and so need a non-null reply. No state
 * is kept.
 */
using System;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Abstract with only static members, so it serves purely as a container for the remote call
    /// wrappers.
    /// </summary>
    internal abstract class RemoteGeoCoder
    {
        public static GeocodeAddress[] GeoCode(GeoStreamRepository repo, OneLineGeoCodeArgs args)
        {
            // The cast throws InvalidCastException if the reply is not an object array; a null
            // reply passes the cast but then fails on data.Length.
            var data = (object[]) repo.Invoke("Geocoder.ashx", "GeoCode", args);
            var geocodeAddresses = new GeocodeAddress[data.Length];
            // Array.CopyTo casts each element into GeocodeAddress, so an element of another type
            // throws instead of being skipped.
            data.CopyTo(geocodeAddresses, 0);
            return geocodeAddresses;
        }

        public static GeocodeAddress[] GeoCode(GeoStreamRepository repo, StructuredGeoCodeArgs args)
        {
            var data = (object[])repo.Invoke("Geocoder.ashx", "GeoCode", args);
            var geocodeAddresses = new GeocodeAddress[data.Length];
            data.CopyTo(geocodeAddresses, 0);
            return geocodeAddresses;
        }

        public static GeocodeAddress[] GeoCode(GeoStreamRepository repo, ExtendedStructuredGeoCodeArgs args)
        {
            // Unlike the two overloads above, this goes through the helper, so a null or empty
            // reply yields an empty array rather than an exception.
            var data = GeoCodeResultToGeoCodeAddresses((object[])repo.Invoke("Geocoder.ashx", "GeoCode", args));
            return data;
        }

        internal static GeocodeAddress[][] BulkGeoCode(GeoStreamRepository geoStreamRepository, GeoCodeArgs[] bulkGeocodeArgs)
        {
            // Uses the argument count as batchSize and sets abortOnSingleFailure, then returns
            // only the Responses part of the BulkResponse.
            return BulkGeoCode(geoStreamRepository, bulkGeocodeArgs, bulkGeocodeArgs.Length, true).Responses;
        }

        internal static BulkResponse<GeocodeAddress[]> BulkGeoCode(GeoStreamRepository geoStreamRepository, GeoCodeArgs[] bulkGeocodeArgs, int batchSize, bool abortOnSingleFailure)
        {
            var results = geoStreamRepository.
                InvokeMultiCall("Geocoder.ashx", "GeoCode", batchSize, abortOnSingleFailure, bulkGeocodeArgs);

            // Each sub-result goes through the same helper as single calls, so a null or empty
            // sub-result becomes an empty GeocodeAddress array.
            return BulkResponse<GeocodeAddress[]>.From(results, result => GeoCodeResultToGeoCodeAddresses((object[]) result));
        }

        [Obsolete("Please use Zennetia.GeoBase.GeoCoder")]
        public static GeocodeAddress[] GeoCode(GeoStreamRepository repository, string Address, string City, string Region, string PostalCode, Country Country)
        {
            // The obsolete overloads differ only in the remote method name (GeoCodeExtended,
            // GeoCodeExtendedTruncate, GeoCode, GeoCodeTruncate) and in which arguments follow.
            var data = (object[])repository.Invoke("Geocoder.ashx", "GeoCodeExtended", Address,
                City, Region, PostalCode, Country);
            var geocodeAddresses = new GeocodeAddress[data.Length];
            data.CopyTo(geocodeAddresses, 0);
            return geocodeAddresses;
        }

        [Obsolete("Please use Zennetia.GeoBase.GeoCoder")]
        public static GeocodeAddress[] GeoCode(GeoStreamRepository repository,
            string address, string city, string region, string postalCode, Country country, int maxResults)
        {
            var data = (object[])repository.Invoke("Geocoder.ashx",
                "GeoCodeExtendedTruncate", address,
                city, region, postalCode,
                country, maxResults);

            var geocodeAddresses = new GeocodeAddress[data.Length];
            data.CopyTo(geocodeAddresses, 0);
            return geocodeAddresses;
        }

        [Obsolete("Please use Zennetia.GeoBase.GeoCoder")]
        public static GeocodeAddress[] GeoCode(GeoStreamRepository repository,
            string address, Country country)
        {
            var data = (object[])repository.Invoke("Geocoder.ashx",
                "GeoCode", address, country);

            var geocodeAddresses = new GeocodeAddress[data.Length];
            data.CopyTo(geocodeAddresses, 0);
            return geocodeAddresses;
        }

        internal static GeocodeAddress[] GeoCode(GeoStreamRepository repository,
            string address, Country country, ExternalGeoCodeMode mode)
        {
            // Same remote method name as the address-and-country overload, with mode appended as a
            // third argument.
            var response = (object[])repository.Invoke("Geocoder.ashx",
                "GeoCode", address, country, mode);

            return GeoCodeResultToGeoCodeAddresses(response);
        }

        internal static GeocodeAddress[] GeoCode(GeoStreamRepository repository,
            int number, string prefix, string typeBefore, string name, string typeAfter, string suffix,
            string city, string region, string postalCode, Country country, int maxResults)
        {
            // Sends the eleven structured parts positionally to StructuredGeoCode, so their order
            // here is the order the remote side receives.
            var response = (object[]) repository.Invoke("Geocoder.ashx",
                "StructuredGeoCode", number, prefix, typeBefore, name, typeAfter, suffix,
                city, region, postalCode, country, maxResults);

            return GeoCodeResultToGeoCodeAddresses(response);
        }

        private static GeocodeAddress[] GeoCodeResultToGeoCodeAddresses(object[] geocodeResult)
        {
            if (geocodeResult == null || geocodeResult.Length == 0)
                return new GeocodeAddress[0];

            var geocodeAddresses = new GeocodeAddress[geocodeResult.Length];
            geocodeResult.CopyTo(geocodeAddresses, 0);
            return geocodeAddresses;
        }

        [Obsolete("Please use Zennetia.GeoBase.GeoCoder")]
        public static GeocodeAddress[] GeoCode(GeoStreamRepository repository,
            string address, Country country, int maxResults)
        {
            var data = (object[])repository.Invoke("Geocoder.ashx",
                "GeoCodeTruncate", address, country, maxResults);

            var geocodeAddresses = new GeocodeAddress[data.Length];
            data.CopyTo(geocodeAddresses, 0);
            return geocodeAddresses;
        }

        internal static Address ReverseGeoCode(GeoStreamRepository repository, LatLon location)
        {
            // The as cast returns null when the reply is null or not an Address, so callers get
            // null rather than an exception.
            return repository.Invoke("Geocoder.ashx", "ReverseGeoCode", location) as Address;
        }

        internal static Address[] BulkReverseGeoCode(GeoStreamRepository repository, LatLon[] latLons)
        {
            return BulkReverseGeoCode(repository, latLons, latLons.Length, abortOnSingleFailure: true).Responses;
        }

        internal static BulkResponse<Address> BulkReverseGeoCode(GeoStreamRepository repository, LatLon[] latLons,
            int batchSize, bool abortOnSingleFailure)
        {
            // Copies the locations into an object array so each one is its own element of the
            // argument array given to InvokeMultiCall.
            var cloned = new object[latLons.Length];
            latLons.CopyTo(cloned, 0);
            var results = repository.InvokeMultiCall("Geocoder.ashx", "ReverseGeoCode",
                batchSize, abortOnSingleFailure, cloned);

            // A direct cast, unlike the single-call as cast: a non-null result of another type
            // throws InvalidCastException, while null stays null.
            return BulkResponse<Address>.From(results, result => (Address) result);
        }

        internal static GeoCodeFull ReverseGeoCodeFull(GeoStreamRepository geoStreamRepository, ReverseGeoCodeArgs args)
        {
            // As with ReverseGeoCode, an unexpected reply type becomes null instead of an
            // exception.
            return geoStreamRepository.Invoke("Geocoder.ashx", "ReverseGeoCodeFull", args) as GeoCodeFull;
        }

        internal static GeoCodeFull[] BulkReverseGeoCodeFull(GeoStreamRepository geoStreamRepository,
            ReverseGeoCodeArgs[] bulkArgs)
        {
            return BulkReverseGeoCodeFull(geoStreamRepository, bulkArgs, bulkArgs.Length, true).Responses;
        }

        internal static BulkResponse<GeoCodeFull> BulkReverseGeoCodeFull(GeoStreamRepository geoStreamRepository,
            ReverseGeoCodeArgs[] bulkArgs, int batchSize, bool abortOnSubCallErrors)
        {
            // abortOnSubCallErrors goes in the same position that abortOnSingleFailure takes in
            // the other bulk calls.
            var results = geoStreamRepository.
                InvokeMultiCall("Geocoder.ashx", "ReverseGeoCodeFull", batchSize, abortOnSubCallErrors, bulkArgs);

            return BulkResponse<GeoCodeFull>.From(results, result => (GeoCodeFull)result);
        }

        internal static LogicalStreetLink ReverseGeoCodeToLink(GeoStreamRepository geoStreamRepository,
            ReverseGeoCodeArgs args)
        {
            return geoStreamRepository.Invoke("Geocoder.ashx", "ReverseGeoCodeToLink", args) as LogicalStreetLink;
        }
    }
}
