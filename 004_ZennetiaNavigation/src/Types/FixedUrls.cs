namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Provides a set of well known URLs used for the various online services used by Nav.
    /// </summary>
    public static class FixedUrls
    {
        /// Used for testing the mall map's connection to zennetia
        public const string API = "api.zennetia.com";

        /// EU version of API - Used for testing the mall map's connection to zennetia
        public const string API_EU = "api.zennetia.eu";

        /// Used for testing the mall map's connection to zennetia(not used anymore)
        public const string API_PREVIEW = "api-preview.zennetia.com";

        /// Used for testing the mall map's connection to zennetia(not used anymore. There is no firewall now)
        public const string API_NAVIGO_BETA = "api-navigo-beta.zennetia.com";

        /// Used for testing the mall map's connection to zennetia(not used anymore)
        public const string API_PRE_PROD_DEV = "api.dev.zennetia.com";

        /// Used for testing the mall map's connection to zennetia(not used anymore)
        public const string API_PRE_PROD_TEST = "api.test.zennetia.com";

        /// Used when providing routing requests from a mall/TDE
        public const string API_CUSTOMER = "customer.api.zennetia.com";

        /// Used when providing routing requests from a mall/TDE
        public const string API_CUSTOMER_PREVIEW = "customer-preview.api.zennetia.com";

        /// <summary>
        /// EU customer host; API_CUSTOMER is the .com counterpart. The _ENDING constants start with
        /// a dot or dash so that a customer prefix joins directly. For example, "fleet1" +
        /// API_CUSTOMER_ENDING gives "fleet1.api.zennetia.com".
        /// </summary>
        public const string API_CUSTOMER_CUSTOMER_EU = "customer.api.zennetia.eu";

        /// Used when providing routing requests from a mall/TDE
        public const string API_CUSTOMER_ENDING = ".api.zennetia.com";

        /// Used when providing routing requests from a mall/TDE
        public const string API_CUSTOMER_ENDING_EU = ".api.zennetia.eu";

        /// Used when providing routing requests from a mall/TDE
        public const string API_CUSTOMER_PREVIEW_ENDING = "-preview.api.zennetia.com";
    }
}
