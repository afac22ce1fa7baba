/*
 * Enum converter for Genesis that supplies Unknown as the DefaultValue to its base converter.
 */
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
	internal class GenesisConverter : AbstractEnumConverter<Genesis>
	{
		public GenesisConverter() {}
		protected override Genesis DefaultValue 
		{
			get { return Genesis.Unknown; }
		}
	}
}
