/*
 * Lists the server targets. Each member carries a Description attribute holding a host name,
 * covering regional, preview, beta, customer and pre-production hosts.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Types
{
    public enum TdeServerTypes
    {
        [Description("api.navhost.example")] Api,
        [Description("api.navhost-eu.example")] ApiEu,
        [Description("api-preview.navhost.example")] ApiPreview,
        [Description("api-navigo-beta.navhost.example")] ApiNavigoBeta,
        [Description("customer.api.navhost.example")] CustomerApi,
        [Description("customer-preview.api.navhost.example")] CustomerApiPeview,
        [Description("customer.api.navhost-eu.example")] CustomerApiEu,
        [Description("api.dev.navhost.example")] ApiPreProdDev,
        [Description("api.test.navhost.example")] ApiPreProdTest,
        /// <summary>
        /// Unlike every other member, Custom's Description holds no host name.
        /// </summary>
        [Description("word/custom")] Custom
    }
}
