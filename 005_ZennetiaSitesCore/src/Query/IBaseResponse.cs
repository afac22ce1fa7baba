/*
 * Common response shape: an error array plus a settable, optional processing time in milliseconds.
 */
namespace Zennetia.Sites.Core.Query
{
    public interface IBaseResponse
    {
        ISitesError[] Errors { get; }
        double? RequestProcessingTimeMs { get; set; }
    }
}
