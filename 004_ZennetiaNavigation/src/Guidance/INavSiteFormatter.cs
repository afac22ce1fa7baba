/*
 * Turns a list of INavSite into a list of display strings for feedback.
 */
using System.Collections.Generic;

namespace Zennetia.Navigation.Guidance
{
    public interface INavSiteFormatter
    {
        List<string> FeedbackNavSiteFormatter(List<INavSite> recentLocations);
    }
}
