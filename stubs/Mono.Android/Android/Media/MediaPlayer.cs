// Stand-in for Android.Media MediaRecorder and MediaPlayer (Mono.Android): no microphone or speaker. The recorder
// creates its output file when it starts and, when stopped, writes the recording: a 3GPP file of AMR-NB silence for
// the time recorded; the player checks its file and completes at once when started.
using System;
using System.IO;
using System.Linq;
using System.Text;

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
        // one 20 ms AMR-NB frame (12.2 kbit/s) of silence, as the codec encodes it
        static readonly byte[] SilentFrame = Convert.FromHexString("3c48f51f966679e1e001e78af0000000c0000000000000000000000000000000");
        string _path;
        DateTime _started;

        public virtual void SetAudioSource(AudioSource audioSource) { }
        public virtual void SetOutputFormat(OutputFormat output_format) { }
        public virtual void SetAudioEncoder(AudioEncoder audio_encoder) { }
        public virtual void SetOutputFile(string path) => _path = path;
        public virtual void Prepare() { }

        public virtual void Start()
        {
            File.WriteAllBytes(_path ?? throw new InvalidOperationException("no output file"), new byte[0]);
            _started = DateTime.UtcNow;
        }

        /// <summary>
        /// Each 20 ms since Start gives one silent frame, with at least one (2.5 s makes 125
        /// frames); Android instead throws when stopped before any audio has arrived.
        /// </summary>
        public virtual void Stop() => File.WriteAllBytes(_path, ThreeGpp(Math.Max(1, (int)((DateTime.UtcNow - _started).TotalMilliseconds / 20))));

        /// <summary>A 3GPP file whose one track holds <paramref name="frames"/> silent AMR-NB frames (8 kHz).</summary>
        static byte[] ThreeGpp(int frames)
        {
            var matrix = BE(0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000);
            var ftyp = Box("ftyp", Encoding.ASCII.GetBytes("3gp4"), BE(0), Encoding.ASCII.GetBytes("isom3gp4"));
            var mdat = Box("mdat", Enumerable.Repeat(SilentFrame, frames).SelectMany(f => f).ToArray());
            var moov = Box("moov",
                Box("mvhd", BE(0, 0, 0, 1000, frames * 20, 0x10000, 0x01000000, 0, 0), matrix, BE(0, 0, 0, 0, 0, 0, 2)),
                Box("trak",
                    Box("tkhd", BE(7, 0, 0, 1, 0, frames * 20, 0, 0, 0, 0x01000000), matrix, BE(0, 0)),
                    Box("mdia",
                        Box("mdhd", BE(0, 0, 0, 8000, frames * 160, 0x55C40000)),
                        Box("hdlr", BE(0, 0), Encoding.ASCII.GetBytes("soun"), BE(0, 0, 0), new byte[1]),
                        Box("minf",
                            Box("smhd", BE(0, 0)),
                            Box("dinf", Box("dref", BE(0, 1), Box("url ", BE(1)))),
                            Box("stbl",
                                Box("stsd", BE(0, 1), Box("samr", BE(0, 1, 0, 0, 0x00020010, 0, 8000 << 16), Box("damr", BE(0), new byte[] { 0, 0, 0x80, 0, 1 }))),
                                Box("stts", BE(0, 1, frames, 160)),
                                Box("stsc", BE(0, 1, 1, frames, 1)),
                                Box("stsz", BE(0, SilentFrame.Length, frames)),
                                Box("stco", BE(0, 1, ftyp.Length + 8)))))));
            return ftyp.Concat(mdat).Concat(moov).ToArray();
        }

        static byte[] Box(string type, params byte[][] content) => BE(8 + content.Sum(c => c.Length)).Concat(Encoding.ASCII.GetBytes(type)).Concat(content.SelectMany(c => c)).ToArray();
        static byte[] BE(params int[] values) => values.SelectMany(v => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }).ToArray();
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
        /// <summary>
        /// Nothing is played: Completion is posted to the main looper at once, and no SetDataSource
        /// or Prepare is needed first, unlike Android, which throws an IllegalStateException when
        /// Start comes before Prepare.
        /// </summary>
        public virtual void Start() => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Completion?.Invoke(this, EventArgs.Empty));
        public virtual void Reset() => _path = null;
        public virtual void Release() { }
    }
}
