using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    /// <summary>
    /// Reads ITag members as concrete Tag objects.
    /// </summary>
    internal class TagConverter : AbstractInterfaceConverter<ITag, Tag>
    {
        public TagConverter() {}
    }
}
