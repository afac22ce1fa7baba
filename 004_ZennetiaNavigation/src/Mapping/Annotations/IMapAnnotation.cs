using System;

namespace Zennetia.Navigation.Mapping.Annotations
{
    /// <summary>
    /// Map annotations allow application code to provide custom appearance for different
    /// types of map features.
    /// </summary>
    public interface IMapAnnotation : IDisposable
    {
        /// <summary>
        /// Gets an id that uniquely identifies this map annotation.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the layer that this annotation has been added to. When this annotation is active,
        /// this property returns the same layer instance that the annotation uses to create layers.
        /// </summary>
        IMapLayer Layer { get; }

        /// <summary>
        /// Adds the annotation tiles to the map.
        /// </summary>
        void Add();

        /// <summary>
        /// Ordering mirrors IMapLayer.AddBelow and AddAbove, but is relative to another annotation.
        /// </summary>
        void AddBelow(IMapAnnotation sibling);

        void AddAbove(IMapAnnotation sibling);

        void RaiseToTop();

        /// <summary>
        /// Get-only here, so an annotation's tag cannot be changed through this interface.
        /// </summary>
        AnnotationTag Tag { get; }
    }
}
