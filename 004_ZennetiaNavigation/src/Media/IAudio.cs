/*
 * Plays a chosen sound bite and can stop the audio player.
 */
namespace Zennetia.Navigation.Media
{
    public interface IAudio
    {
        void PlaySound(SoundBite soundType);

        void StopPlayer();
    }
}
