// Part of the console stand-in for the phone (see Program.cs): the phone's speech and sound
// player. Nothing is spoken or played here: each line says what would be heard, and the host
// keeps the list.
using System;
using System.Collections.Generic;
using Zennetia.Navigation.Announcer;
using Zennetia.Navigation.Media;

namespace Zennetia.NavigationHost
{
    public class HostSpeech : INavAnnouncer, IAudio
    {
        /// <summary>What was said and played, in order ("say: ..." / "sound: ...").</summary>
        public List<string> Heard { get; } = new List<string>();

        public void Say(string text) => Hear("say: " + text);

        public bool IsTtsBusy() => false;

        public void PlaySound(SoundBite soundType) => Hear("sound: " + soundType);

        public void StopPlayer()
        {
        }

        void Hear(string what)
        {
            lock (Heard) Heard.Add(what);
            Console.WriteLine($"[{what}]");
        }
    }
}
