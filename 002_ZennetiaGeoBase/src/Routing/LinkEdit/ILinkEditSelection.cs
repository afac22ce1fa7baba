namespace Zennetia.GeoBase.Routing.LinkEdit
{
	/// <summary>
	/// The links a LinkEdit applies to. An implementation is stored as its type name and its
	/// ToString form, and is built back through a constructor that takes that string.
	/// </summary>
	public interface ILinkEditSelection
	{
	}
}
