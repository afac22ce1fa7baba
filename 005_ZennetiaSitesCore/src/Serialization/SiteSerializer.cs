/*
 * Public entry point for turning site-domain models to and from JSON with Json.NET. Each model has
 * a reader that deserializes into its concrete class and a ToJson overload that passes that
 * concrete type to Json.NET as the root type. The TDE and mobile API readers go one step further
 * and wrap the parsed record in a Site built with a new RouteStopResolver.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Zennetia.Sites.Core.Models;
using Zennetia.Sites.Core.Serialization;
using Zennetia.Sites.Core.Query;
using Zennetia.Sites.Core.Query.SitesIntersectionService;
using Zennetia.Sites.Core.Routing;

namespace Zennetia.Sites.Core.Serialization
{
    public static class SiteSerializer
    {
        public static string ToJson<TSource, TDest>(TSource model)
        {
            // TDest is passed to Json.NET as the declared type of the root value.
            return JsonConvert.SerializeObject(model, typeof(TDest), new JsonSerializerSettings());
        }


        /// <summary>
        /// Null or empty input returns defaultValue, which is default(T) unless the caller supplies
        /// one, without any parsing.
        /// </summary>
        public static T FromJson<T>(string json, T defaultValue = default(T))
        {
            if (string.IsNullOrEmpty(json))
            {
                return defaultValue;
            }

            T concrete = JsonConvert.DeserializeObject<T>(json);

            return concrete;
        }

        public static Zennetia.Sites.Core.Models.ISite FromJson(string json)
        {
            return FromJson<Site>(json);
        }

        [System.ObsoleteAttribute("Deprecated please use SiteFromTdeJson instead")]
        public static Zennetia.Sites.Core.Models.ISite TdeSiteFromJson(string json)
        {
            return FromJson<TdeSite>(json);
        }

        /// <summary>
        /// Parses the TDE record, then builds a Site from it with a new RouteStopResolver, so the
        /// caller gets a Site rather than the raw TdeSite that TdeSiteFromJson returns.
        /// </summary>
        public static Zennetia.Sites.Core.Models.ISite SiteFromTdeJson(string json)
        {
            var tdeSite = FromJson<TdeSite>(json);

            return new Zennetia.Sites.Core.Models.Site(new RouteStopResolver(), tdeSite);
        }

        /// <summary>
        /// Same two steps as SiteFromTdeJson, but the input is parsed as a MobileApiSite.
        /// </summary>
        public static Zennetia.Sites.Core.Models.ISite SiteFromMobileApiJson(string json)
        {
            var mobileApiSite = FromJson<MobileApiSite>(json);

            return new Zennetia.Sites.Core.Models.Site(new RouteStopResolver(), mobileApiSite);
        }

        public static string ToJson(Zennetia.Sites.Core.Models.ISite site)
        {
            return ToJson<ISite, Site>(site);
        }

        public static Zennetia.Sites.Core.Models.ISubscription SubscriptionFromJson(string json)
        {
            return FromJson<Subscription>(json);
        }

        public static string ToJson(Zennetia.Sites.Core.Models.ISubscription subscription)
        {
            return ToJson<ISubscription, Subscription>(subscription);
        }

        /// <summary>
        /// Serializes the whole sequence as one JSON array, with IEnumerable&lt;Site&gt; as the
        /// root type.
        /// </summary>
        public static string ToJsonArray(IEnumerable<Zennetia.Sites.Core.Models.ISite> sites)
        {
            return ToJson<IEnumerable<ISite>, IEnumerable<Site>>(sites);
        }

        public static IAccessPath[] AccessPathsFromJson(string json)
        {
            return FromJson<AccessPath[]>(json);
        }

        public static string ToJson(IAccessPath[] accesspaths) 
        {
            return ToJson<IAccessPath[], AccessPath[]>(accesspaths);
        }

        public static IAddress[] AddressesFromJson(string json)
        {
            return FromJson<Address[]>(json);
        }

        public static string ToJson(IAddress[] addresses) 
        {
            return ToJson<IAddress[], Address[]>(addresses);
        }

        public static IPhoneNumber[] PhoneNumbersFromJson(string json)
        {
            return FromJson<PhoneNumber[]>(json);
        }

        public static string ToJson(IPhoneNumber[] phoneNumbers) 
        {
            return ToJson<IPhoneNumber[], PhoneNumber[]>(phoneNumbers);
        }
    }
}
