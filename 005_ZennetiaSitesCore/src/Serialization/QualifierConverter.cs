/*
 * Reads IDictionary<string, object> members as a plain Dictionary<string, object> through the
 * shared interface converter.
 */
using System.Collections.Generic;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class QualifierConverter : AbstractInterfaceConverter<IDictionary<string, object>, Dictionary<string, object> > 
    {
        public QualifierConverter() {}
    }
}
