/*
 * Declares only Dispose, plus a parameterless void JunctionUpdateHandler delegate.
 */
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Mapping;

namespace Zennetia.Navigation.Junctions
{    
    public interface IJunctionManager
    {
        void Dispose();        
    }

    public delegate void JunctionUpdateHandler();
}
