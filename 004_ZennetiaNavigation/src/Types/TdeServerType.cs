using System;
using System.Collections.Immutable;
using System.Collections.Generic;


namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Maps routing server host names to server types, regions and production status. Host matching
    /// ignores case.
    /// </summary>
    public class TdeServerType
    {
        public static readonly string NZ_TEST_TDE_URL = "http://api-test.example";
        public static readonly string API_PREVIEW_TDE_URL = Convert(TdeServerTypes.ApiPreview);
        public static readonly string PROD_TDE_URL = Convert(TdeServerTypes.Api);
        public static readonly string PRE_PROD_DEV_TDE_URL = Convert(TdeServerTypes.ApiPreProdDev);
        public static readonly string PRE_PROD_TEST_TDE_URL = Convert(TdeServerTypes.ApiPreProdTest);

        /// <summary>
        /// Preview hosts, customer preview hosts and custom hosts are not production.
        /// </summary>
        public static readonly IImmutableSet<TdeServerTypes> PROD_TYPES
            = ImmutableHashSet.Create(TdeServerTypes.Api, TdeServerTypes.ApiEu, TdeServerTypes.CustomerApi, TdeServerTypes.CustomerApiEu);

        public static readonly IImmutableSet<TdeServerTypes> EU_TYPES
            = ImmutableHashSet.Create(TdeServerTypes.ApiEu, TdeServerTypes.CustomerApiEu);

        /// <summary>
        /// Builds a new array on every access.
        /// </summary>
        public static TdeServerTypes[] CustomerTypes => new[] {
            TdeServerTypes.CustomerApi, TdeServerTypes.CustomerApiEu, TdeServerTypes.CustomerApiPeview
        };

        /**
         * Hold the mapping from shortNames of servers to their URL's
         */
        public static readonly IDictionary<string, string> SHORT_NAMES_TO_URLS
            = new Dictionary<string, string>() {
                {"nztest", NZ_TEST_TDE_URL},
                {"prod", Convert(TdeServerTypes.Api)},
                {"preview", Convert(TdeServerTypes.ApiPreview)}
            };

        /**
         * Check if a server is into the eu
         * @param server the server to check
         * @return if the server is in eu
         */
        public static bool IsEu(string server)
        {
            // Only ApiEu and CustomerApiEu count. Any other host ending in ".eu" is not EU here,
            // unlike in GetRegion.
            return EU_TYPES.Contains(Convert(server));
        }
        
        /**
         * Convert from enum to String
         * @param server the server we  want to convert
         * @return the actual TDE server name
         */
        public static string Convert(TdeServerTypes server, string curServer=null)
        {
            // Customer and custom types have no fixed host, so the caller's curServer is returned,
            // which is null by default. An unlisted value gives an empty string.
            switch (server)
            {
                case (TdeServerTypes.Api):
                    return "api.zennetia.com";
                case (TdeServerTypes.ApiEu):
                    return "api.zennetia.eu";
                case (TdeServerTypes.ApiPreview):
                    return "api-preview.zennetia.com";
                case (TdeServerTypes.ApiNavigoBeta):
                    return "api-navigo-beta.zennetia.com";
                case (TdeServerTypes.ApiPreProdDev):
                    return "api.dev.zennetia.com";
                case (TdeServerTypes.ApiPreProdTest):
                    return "api.test.zennetia.com";
                case (TdeServerTypes.CustomerApi):
                case (TdeServerTypes.CustomerApiPeview):
                case (TdeServerTypes.CustomerApiEu):
                case (TdeServerTypes.Custom):
                    return curServer;
                default:
                    return string.Empty;
            }
        }

        /**
         * Convert TDE server string to the enum type
         * @param server the server to convert
         * @return the converted server
         */
        public static TdeServerTypes Convert(string server)
        {
            // The "-preview" suffix must be checked before ".api.zennetia.com", because that suffix
            // matches too. For example "acme-preview.api.zennetia.com" is a customer preview host.
            // A null server throws here.
            if (server.EndsWith("-preview.api.zennetia.com", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.CustomerApiPeview;
            }
            else if (server.EndsWith(".api.zennetia.com", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.CustomerApi;
            }
            else if (server.EndsWith(".api.zennetia.eu", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.CustomerApiEu;
            }
            else if (server.Equals("api.zennetia.com", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.Api;
            }
            else if (server.Equals("api.zennetia.eu", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.ApiEu;
            }
            else if (server.Equals("api-preview.zennetia.com", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.ApiPreview;
            }
            else if (server.Equals("api-navigo-beta.zennetia.com", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.ApiNavigoBeta;
            }
            else if (server.Equals("api.dev.zennetia.com", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.ApiPreProdDev;
            }
            else if (server.Equals("api.test.zennetia.com", StringComparison.OrdinalIgnoreCase))
            {
                return TdeServerTypes.ApiPreProdTest;
            }
            // Any other host, including an empty string, is treated as custom.
            return TdeServerTypes.Custom;
        }

        /**
         * Check if a server is production
         * @param server the server
         * @return server is production
         */
        public static bool IsProduction(string server)
        {
            return PROD_TYPES.Contains(Convert(server));
        }

        /// <summary>
        /// Anything not EU is US, including custom hosts.
        /// </summary>
        public static TdeRegion RegionFor(string server) => IsEu(server) ? TdeRegion.EU : TdeRegion.US;
        
        public static string UrlFor(TdeRegion region) => region == TdeRegion.EU ? "api.zennetia.eu" : "api.zennetia.com";
        
        /// <summary>
        /// Example: ("acme", EU) gives "acme.api.zennetia.eu", which Convert(string) maps back to
        /// CustomerApiEu.
        /// </summary>
        public static string GetApiHost(TdeRegion region, string customerName)
        {
            var regionHost = region == TdeRegion.EU ? ".api.zennetia.eu" : ".api.zennetia.com";
            return customerName + regionHost;
        }

        /// <summary>
        /// Looks only at the last three characters, so any host ending in ".eu" counts as EU. Null,
        /// blank or five-character-or-shorter input, such as "x.eu", gives US.
        /// </summary>
        public static TdeRegion GetRegion(string tdeServer)
        {
            if (!string.IsNullOrWhiteSpace(tdeServer) && tdeServer.Length > 5)
            {
                if (tdeServer.Substring(tdeServer.Length - 3, 3).Equals(".eu", StringComparison.OrdinalIgnoreCase))
                    return TdeRegion.EU;
            }
            return TdeRegion.US;
        }
       
    }
}
