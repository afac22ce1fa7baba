using LanguageExt;

namespace Zennetia.Navigation.Views
{
    public partial class MapboxMap
    {
        /// <summary>The refresh timer: every 300 ms it asks for a map update while the map renders.</summary>
        private void CreateTimer()
        {
            var timer = new System.Timers.Timer(_timeSpanUpdateMap.TotalMilliseconds) { AutoReset = true };
            timer.Elapsed += (sender, e) => ScheduleUpdteMap(sender, e);
            _timer = Prelude.Some(timer);
        }
    }
}
