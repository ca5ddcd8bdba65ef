// Stand-in for Android.Media MediaRecorder and MediaPlayer (Mono.Android): no microphone or speaker. The recorder
// writes an empty output file when it starts (so the recording exists); the player checks its file and completes
// at once when started.
using System;
using System.IO;

namespace Android.Media
{
    public enum AudioSource
    {
        Mic = 1
    }

    public enum OutputFormat
    {
        ThreeGpp = 1
    }

    public enum AudioEncoder
    {
        AmrNb = 1
    }

    public class MediaRecorder : Java.Lang.Object
    {
        string _path;

        public virtual void SetAudioSource(AudioSource audioSource) { }
        public virtual void SetOutputFormat(OutputFormat output_format) { }
        public virtual void SetAudioEncoder(AudioEncoder audio_encoder) { }
        public virtual void SetOutputFile(string path) => _path = path;
        public virtual void Prepare() { }
        public virtual void Start() => File.WriteAllBytes(_path ?? throw new InvalidOperationException("no output file"), new byte[0]);
        public virtual void Stop() { }
        public virtual void Reset() => _path = null;
        public virtual void Release() { }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        string _path;

        public event EventHandler Completion;

        public virtual void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new IOException("setDataSource failed: " + path);
            _path = path;
        }

        public virtual void Prepare() { }
        public virtual void Start() => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Completion?.Invoke(this, EventArgs.Empty));
        public virtual void Reset() => _path = null;
        public virtual void Release() { }
    }
}
