/*
 * Declares an internal sound player with a settable volume and synchronous file playback.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Navigation
{
    [Unobfuscated]
    interface ISoundPlayer
    {
        [Unobfuscated]
        ushort Volume { get; set; }

        [Unobfuscated]
        void PlaySync(string filename);
    }
}
