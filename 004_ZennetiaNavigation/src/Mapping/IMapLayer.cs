/*
 * A disposable map layer with a string id. It can be created, added, removed or raised to the top,
 * and placed in draw order below or above a sibling, below the labels, or below or above the
 * traffic layer.
 */
using System;

namespace Zennetia.Navigation.Mapping
{
    public interface IMapLayer : IDisposable
    {
        string Id { get; }

        void RaiseToTop();

        void Add();

        void AddBelow(IMapLayer sibling);

        void AddAbove(IMapLayer sibling);

        void AddBelowLabels();

        void AddBelowTrafficLayer();

        void AddAboveTrafficLayer();

        void Create();

        void Remove();
    }
}
