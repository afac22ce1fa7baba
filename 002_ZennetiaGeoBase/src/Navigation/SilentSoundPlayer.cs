/*
 * Sound player that makes no sound: Volume always reads 0, assigned values are discarded, and
 * PlaySync returns at once.
 */
namespace Zennetia.GeoBase.Navigation
{
    internal class SilentSoundPlayer : ISoundPlayer
    {
        #region ISoundPlayer Members

        public ushort Volume
        {
            get { return 0; }
            set {}
        }

        public void PlaySync(string filename)
        {
        }

        #endregion
    }
}
