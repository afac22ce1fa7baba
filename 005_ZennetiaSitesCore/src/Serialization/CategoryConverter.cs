/*
 * Binds the ICategory interface to the Category class through the shared interface converter base.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class CategoryConverter : AbstractInterfaceConverter<ICategory, Category>
    {
    }
}
