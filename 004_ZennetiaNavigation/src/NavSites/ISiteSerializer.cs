/*
 * Converts navigation sites to and from JSON. One reader also reverse geocodes, and another builds
 * a Site from TDE JSON.
 */
using Zennetia.Sites.Core.Models;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation.NavSites
{
    public interface ISiteSerializer
    {
        Site SiteFromTdeJson(string siteJson);
        string ToJson(INavSite site);
        INavSite FromJsonWithReverseGeocode(string siteJson);
        INavSite FromJson(string siteJson);
    }
}
