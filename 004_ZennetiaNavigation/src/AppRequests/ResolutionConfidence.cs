/*
 * Two-level confidence where Exact is 0 and so the default, Ambiguous otherwise.
 */
namespace Zennetia.Navigation.AppRequests
{
    public enum ResolutionConfidence
    {
        Exact,
        Ambiguous,
    }
}
