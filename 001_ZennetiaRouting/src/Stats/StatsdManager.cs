/*
 * Stats manager built from a service name, a server and a port. Its GetTimer returns the same kind
 * of timer as the null manager, which simply runs the timed code.
 */
using System.Collections.Concurrent;

namespace Zennetia.Routing.Stats
{
    public class StatsdManager : IStatsdManager
    {
        public StatsdManager(string serviceName, string server = "localhost", int port = 8125)
        {
        }

        private string StatsPrefix
        {
            get; set;
        }

        public IStatsdTimer GetTimer(string metric, string particulars)
        {
            return new NullTimer();
        }
    }
}
