using Zennetia.Sites.Core.Query.SitesIntersectionService;

namespace Zennetia.Sites.Core.Serialization
{
    /// <summary>
    /// Lets IUnitPoint members be read as UnitPoint; the base converter does the work.
    /// </summary>
    internal class UnitPointConverter : AbstractInterfaceConverter<IUnitPoint, UnitPoint>
    {
    }
}
