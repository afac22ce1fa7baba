/*
 * Requests to add an annotation implement this, so each request carries a tag.
 */
namespace Zennetia.Navigation.Mapping.Annotations
{
    public interface IAnnotationArgs
    {
        AnnotationTag Tag { get; set; }
    }
}
