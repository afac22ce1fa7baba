using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Core.Gps
{
    /// <summary>
    /// Parses GPS sentences of various formats and returns position matching information
    /// </summary>
    public interface IGpsParser
    {
        /// <summary>
        /// Updates the caller's Position in place through ref instead of returning a new one.
        /// </summary>
        void Parse(string gpsSentence, ref Position position);
    }
}
