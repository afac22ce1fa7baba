/*
 * Plays sound files through an Android MediaPlayer and blocks the caller until playback ends.
 */
using System;
using Android.Media;
using Android.Content.Res;

namespace Zennetia.GeoBase.Navigation
{
    internal class AndroidSoundPlayer : ISoundPlayer
    {
        MediaPlayer _player = new MediaPlayer();
        ushort _volume;

        #region ISoundPlayer Members

        public ushort Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                // Scales the 0–65535 volume to the 0–1 range the player takes, so 32767 gives
                // about 0.5 on both channels.
                float player_vol = _volume / (float)ushort.MaxValue;
                _player.SetVolume(player_vol, player_vol);
            }
        }

        public void PlaySync(string filename)
        {
            // Resets the player so a new data source can be set after an earlier playback.
            _player.Reset();
            _player.SetDataSource(filename);
            try
            {
                _player.Prepare();
                _player.Start();
                // Spins on IsPlaying, holding the calling thread until the sound has finished.
                do
                {
                    
                } while (_player.IsPlaying);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
