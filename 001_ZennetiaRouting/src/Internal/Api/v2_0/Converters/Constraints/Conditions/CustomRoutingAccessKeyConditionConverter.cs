using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	class CustomRoutingAccessKeyConditionConverter : BasicConditionConverter<CustomRoutingAccessKeyCondition>
	{
		public CustomRoutingAccessKeyConditionConverter()
			: base("CustomRoutingAccessKey", () => default(CustomRoutingAccessKeyCondition)) { }
	}
}
