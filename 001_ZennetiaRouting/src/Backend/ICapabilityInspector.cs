/*
 * Declares one check: whether a backend can service a protocol request.
 */
namespace Zennetia.Routing.Backend
{
	public interface ICapabilityInspector
	{
		bool CanService(Internal.Protocol.Request request);
	}
}
