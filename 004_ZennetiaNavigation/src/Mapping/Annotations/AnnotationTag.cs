namespace Zennetia.Navigation.Mapping.Annotations
{
    /// <summary>
    /// The possible tags that <see cref="IMapAnnotation"/>s and their layers have.
    /// </summary>
    public enum AnnotationTag
    {
        /// <summary>
        /// Yard is value 0, so a default tag reads as Yard rather than as no tag.
        /// </summary>
        Yard,
        AccessPath,
        RouteLine,
        TrafficLine,
        Gate,
        TurnArrow,
        PushPin,
        Destination,
        Vehicle,
    }
}
