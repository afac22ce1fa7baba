using System;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// Creates an untyped repository object from a proxy and an invalid-token callback.
    /// </summary>
    public interface IGeoStreamRepositoryFactory
    {
        object Create(IGeoStreamRepository proxy, Action<string> invalidTokenCallback);
    }
}
