/*
 * Declares a class with no members, so an instance carries only its type.
 */
namespace Zennetia.Navigation.DataDownloader.Event
{
  public class JunctionDataChanged
  {
	
  }
}
