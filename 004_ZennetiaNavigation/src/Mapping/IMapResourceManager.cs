/*
 * Gives style URLs for style arguments and rewrites resource URLs according to their resource
 * kind.
 */
using System;

namespace Zennetia.Navigation.Mapping
{
    public interface IMapResourceManager : IDisposable
    {
        string GetStyleUrl(MapStyleArgs mapStyleArgs);

        string TransformUrl(ResourceKind kind, string url);
    }
}
