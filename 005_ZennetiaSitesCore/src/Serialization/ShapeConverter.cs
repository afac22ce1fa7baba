/*
 * Enum converter for YardShape that supplies Circle as the DefaultValue to its base converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
	internal class ShapeConverter : AbstractEnumConverter<YardShape>
	{
		public ShapeConverter() {}
		protected override YardShape DefaultValue 
		{
			get { return YardShape.Circle; }
		}
	}
}
