namespace Zennetia.Navigation.Mapping.Annotations
{
    /// <summary>
    /// Provides a factory pattern for creating the map layers used by annotations.
    /// Each platform must create it's own implementation of <see cref="IAnnotationFactory"/>
    /// which are resolved by the IoC container.
    /// </summary>
    public interface IAnnotationFactory
    {
        /// <summary>
        /// One create method per layer kind (image, polygon, polyline), each taking its matching
        /// args type.
        /// </summary>
        IImgLayer CreateImgLayer(ImgAnnotationArgs annotationArgs);

        IPolygonLayer CreatePolygonLayer(PolygonAnnotationArgs annotationArgs);

        IPolylineLayer CreatePolylineLayer(PolylineAnnotationArgs annotationArgs);
    }
}
