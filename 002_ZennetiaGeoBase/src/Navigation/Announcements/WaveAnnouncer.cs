/*
 * Speaks an announcement by playing one wave file per word. Each line of a PlayItem's text is
 * split on whitespace, and each word is lower-cased and mapped to '<word>.wav' under the item's
 * own folder, or under the folder given at construction when the item's folder is empty. Each file
 * plays synchronously through the announcer's sound player, with begin and end sound events raised
 * around it. Volume is passed straight through to that player.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Navigation.Announcements
{
    public abstract class WaveAnnouncer : Announcer
    {
        #region Member Variables

        protected string basePath;

        /// <summary>
        /// Created by CreateSoundPlayer when the field initializer runs, before the constructor
        /// body. Volume reads and writes go to this player.
        /// </summary>
        internal ISoundPlayer Player = CreateSoundPlayer();

        /// <summary>
        /// Matches each run of non-whitespace characters, so 'turn  left' yields the two words
        /// 'turn' and 'left', and repeated spaces produce no empty file names.
        /// </summary>
        private Regex _words = new Regex(@"\S+");

        #endregion

        #region Properties

        public override ushort Volume
        {
            get { return Player.Volume; }
            set { Player.Volume = value; }
        }

        #endregion

        #region Constructor

        protected WaveAnnouncer(string path, string threadName, bool printFiles)
            : base(threadName, printFiles)
        {
            basePath = path;
        }

        #endregion

        #region Helper Methods

        protected override void PlaySyncImpl(PlayItem item)
        {
            // Construct the proper path.
            string path = item.Path == String.Empty ? basePath : item.Path;

            // Words play in text order, and the next file starts only after the previous PlaySync
            // call returns.
            foreach (string line in item.Text)
            { 
                // Break out into a list of simple wav files to playback
                foreach (Match word in _words.Matches(line))
                {
                    // The invariant culture keeps file names the same on any device culture, so
                    // 'Left' always maps to 'left.wav'.
                    string sound = word.Value.ToLower(CultureInfo.InvariantCulture);
                    string filename = Path.Combine(path, sound + ".wav");
                    
                    RaiseBeginSound(item, sound);
                    Player.PlaySync(filename);
                    RaiseEndSound(item, sound);
                }
            }
        }

        public PlayItem CreatePlayItem(string files)
        {
            return new PlayItem { Text = new LazyString(files) };
        }

         public PlayItem CreatePlayItem(string path, string files)
        {
            return new PlayItem { Text = new LazyString(files), Path = path };
        }

        [Obsolete("Use CreatePlayItem() instead.")]
        public void Play(PlayItem playItem, string fname)
        {
            // The lock makes the Queued check and the append one step, so a queued item throws
            // instead of being changed.
            lock (playItem)
            {
                if (playItem.Queued)
                    throw new TemporarilyUnableToComplyException("PlayItem objects may not be modified while they are queued.");

                playItem.Text += fname;
            }
        }

        private static ISoundPlayer CreateSoundPlayer()
        {
            return new AndroidSoundPlayer();
        }

        internal abstract Instruction CreateInstruction();

        #endregion
    }
}
