/*
 * Wraps a Repository; Unwrap returns it directly, not as an Option.
 */
using Zennetia.GeoBase.Repositories;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Guidance
{
    public interface IRepository : IExecuteWithContext
    {
        Repository Unwrap();
    }
}
