/*
 * Supplies recent places as an IEnumerable of INavSite for feedback code.
 */
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.Navigation.Guidance;
using Zennetia.Sites.Core;

namespace Zennetia.Navigation.Feedback
{
    public interface IRecentPlacesFetcher
    {
        IEnumerable<INavSite> GetRecentPlaces();
    }
}
