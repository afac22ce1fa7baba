// Plain stand-in for Android.Media of Mono.Android: the media player the spoken prompts play
// through. There is no audio device off a phone: the player keeps its state (source, volume,
// prepared, playing) and a started sound has finished at once.
using System;
using System.IO;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        enum State
        {
            Idle,
            Initialized,
            Prepared,
            Started,
        }

        State _state;

        public string DataSource { get; private set; }

        public float LeftVolume { get; private set; } = 1;

        public float RightVolume { get; private set; } = 1;

        public bool IsPlaying => false;

        public void SetVolume(float leftVolume, float rightVolume)
        {
            LeftVolume = leftVolume;
            RightVolume = rightVolume;
        }

        public void Reset()
        {
            _state = State.Idle;
            DataSource = null;
        }

        public void SetDataSource(string path)
        {
            if (_state != State.Idle) throw new Java.Lang.IllegalStateException("setDataSource called in state " + _state);
            DataSource = path;
            _state = State.Initialized;
        }

        public void Prepare()
        {
            if (_state != State.Initialized) throw new Java.Lang.IllegalStateException("prepare called in state " + _state);
            if (!File.Exists(DataSource)) throw new Java.IO.IOException("Prepare failed.: status=0x1 (" + DataSource + ")");
            _state = State.Prepared;
        }

        public void Start()
        {
            if (_state != State.Prepared) throw new Java.Lang.IllegalStateException("start called in state " + _state);
            _state = State.Started;
        }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : System.Exception
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
