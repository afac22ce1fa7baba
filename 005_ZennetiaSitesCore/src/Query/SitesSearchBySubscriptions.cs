/*
 * Adds no fields; filters only by the inherited subscription predicate, site model and paging.
 */
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query
{
	public class SitesSearchBySubscriptions : BaseSitesSearch, ISitesSearchBySubscriptions
	{
	}
}
