/*
 * Stats manager whose timers just run the timed code and record nothing.
 */
namespace Zennetia.Routing.Stats
{
    public class NullStatsdManager : IStatsdManager
    {
        public IStatsdTimer GetTimer(string metric, string particulars)
        {
            return new NullTimer();
        }
    }
}
