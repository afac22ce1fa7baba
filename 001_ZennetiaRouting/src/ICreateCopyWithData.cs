/*
 * Generic contract for producing a copy of type T with a given U replaced.
 */
namespace Zennetia.Routing
{
	public interface ICreateCopyWithData<T, U>
	{
		T CreateCopyWithData(U toReplace);
	}
}
