using System;

namespace Zennetia.Navigation.Mapping.Annotations
{
    /// <summary>
    /// An annotation drawn by a layer the platform's annotation factory makes from its args.
    /// </summary>
    public abstract class MapAnnotation<TArgs> : IMapAnnotation where TArgs : IAnnotationArgs
    {
        protected readonly IAnnotationFactory Factory;

        protected MapAnnotation(TArgs args, IAnnotationFactory factory)
        {
            Args = args;
            Factory = factory;
            // This virtual call runs before derived constructors, so CreateLayer may rely only on
            // args and Factory, both set above.
            Layer = CreateLayer(args);
        }

        /// <summary>
        /// One id for the annotation's whole life, kept across Update.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public TArgs Args { get; private set; }

        /// <summary>
        /// Made here but not on the map until Add, AddBelow or AddAbove.
        /// </summary>
        public IMapLayer Layer { get; private set; }

        public AnnotationTag Tag => Args.Tag;

        protected abstract IMapLayer CreateLayer(TArgs args);

        public void Add() => Layer.Add();

        public void AddBelow(IMapAnnotation sibling) => Layer.AddBelow(sibling.Layer);

        public void AddAbove(IMapAnnotation sibling) => Layer.AddAbove(sibling.Layer);

        public void RaiseToTop() => Layer.RaiseToTop();

        /// <summary>Draws the annotation anew from new args, in the place of the old layer.</summary>
        public void Update(TArgs args)
        {
            var old = Layer;
            // Args is replaced first so Tag and CreateLayer see the new args.
            Args = args;
            Layer = CreateLayer(args);
            // The new layer goes in above the old one before the old one is removed. It takes the
            // old one's place in the order, and the annotation never leaves the map.
            Layer.AddAbove(old);
            old.Remove();
            old.Dispose();
        }

        public void Dispose()
        {
            // Removed from the map before disposal, as in Update.
            Layer.Remove();
            Layer.Dispose();
        }
    }

    public class ImgMapAnnotation : MapAnnotation<ImgAnnotationArgs>
    {
        public ImgMapAnnotation(ImgAnnotationArgs args, IAnnotationFactory factory) : base(args, factory)
        {
        }

        protected override IMapLayer CreateLayer(ImgAnnotationArgs args) => Factory.CreateImgLayer(args);
    }

    public class PolylineMapAnnotation : MapAnnotation<PolylineAnnotationArgs>
    {
        public PolylineMapAnnotation(PolylineAnnotationArgs args, IAnnotationFactory factory) : base(args, factory)
        {
        }

        protected override IMapLayer CreateLayer(PolylineAnnotationArgs args) => Factory.CreatePolylineLayer(args);
    }

    public class PolygonMapAnnotation : MapAnnotation<PolygonAnnotationArgs>
    {
        public PolygonMapAnnotation(PolygonAnnotationArgs args, IAnnotationFactory factory) : base(args, factory)
        {
        }

        protected override IMapLayer CreateLayer(PolygonAnnotationArgs args) => Factory.CreatePolygonLayer(args);
    }
}
