/*
 * Supplies an immutable list of headers on each call.
 */
using System.Collections.Immutable;

namespace Zennetia.Navigation.Comms.Headers
{
    public interface IHeaderSource
    {
        ImmutableList<Header> Headers();
    }
}
