/*
 * Empty message type that RoadEditsStalenessMonitor schedules on the event bus to trigger its
 * staleness check.
 */
namespace Zennetia.Navigation.DataDownloader
{
  public class CheckRoadEditsStaleness
  {
  }
}
