// Stands in for Unity's sound types: AudioClip, AudioSource, WWW (file:// downloads that decode WAV and MP3 for real)
// and Microphone (fed from the WAV file that the player's --mic names). Time is the simulated clock; nothing is heard.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NLayer;

namespace UnityEngine
{
    /// <summary>Sound data: interleaved float samples, as Unity keeps a decompressed clip.</summary>
    public class AudioClip : Object
    {
        float[] data = new float[0];
        int frames;
        int rate = 44100, channelCount = 1;

        /// <summary>An empty clip (Unity's scripts make one only as a placeholder).</summary>
        public AudioClip() { name = ""; }

        internal AudioClip(string name, float[] data, int channels, int frequency, int frames = -1)
        {
            this.name = name;
            this.data = data;
            channelCount = Math.Max(1, channels);
            rate = frequency;
            this.frames = frames >= 0 ? frames : data.Length / channelCount;
        }

        /// <summary>Length in sample frames (one per channel group).</summary>
        public int samples { get { return frames; } }
        public int frequency { get { return rate; } }
        public int channels { get { return channelCount; } }

        /// <summary>
        /// Fills data with interleaved samples from frame offsetSamples on; as in Unity, a read past the end wraps to
        /// the start. Parts of a clip that hold no sound yet (a microphone clip) read as 0.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || frames == 0) return false;
            long total = (long)frames * channelCount;
            long start = ((long)offsetSamples * channelCount % total + total) % total;
            for (int i = 0; i < data.Length; i++)
            {
                long at = (start + i) % total;
                data[i] = at < this.data.Length ? this.data[at] : 0f;
            }
            return true;
        }

        static readonly Dictionary<string, AudioClip> resources = new Dictionary<string, AudioClip>();

        /// <summary>The clip asset at Resources/&lt;path&gt;.wav (or .mp3), as the layouts name AudioClip fields.</summary>
        public static AudioClip LoadResource(string resourcePath)
        {
            if (resources.TryGetValue(resourcePath, out AudioClip found)) return found;
            string basePath = Path.Combine(Resources.Folder, resourcePath.Replace('/', Path.DirectorySeparatorChar));
            string file = File.Exists(basePath + ".wav") ? basePath + ".wav" : basePath + ".mp3";
            AudioClip clip = Decode(file);
            clip.name = Path.GetFileName(resourcePath);
            return resources[resourcePath] = clip;
        }

        /// <summary>Decodes a WAV (NAudio) or MP3 (NLayer) file; throws with a plain message when it cannot.</summary>
        internal static AudioClip Decode(string file)
        {
            if (!File.Exists(file)) throw new FileNotFoundException("No such file: " + file, file);
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] head = new byte[12];
            int read;
            using (FileStream s = File.OpenRead(file)) read = s.Read(head, 0, head.Length);
            bool wav = read >= 12 && head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F'
                && head[8] == 'W' && head[9] == 'A' && head[10] == 'V' && head[11] == 'E';
            bool mp3 = read >= 3 && (head[0] == 'I' && head[1] == 'D' && head[2] == '3' || head[0] == 0xFF && (head[1] & 0xE0) == 0xE0);
            try
            {
                if (wav)
                {
                    using (var reader = new WaveFileReader(file))
                        return Read(name, reader.ToSampleProvider(), reader.WaveFormat.Channels, reader.WaveFormat.SampleRate);
                }
                if (mp3)
                {
                    using (var mpeg = new MpegFile(file))
                    {
                        var all = new List<float>();
                        var buffer = new float[4096 * Math.Max(1, mpeg.Channels)];
                        int n;
                        while ((n = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                            for (int i = 0; i < n; i++) all.Add(buffer[i]);
                        if (all.Count == 0) throw new InvalidDataException("no MPEG audio frames");
                        return new AudioClip(name, all.ToArray(), mpeg.Channels, mpeg.SampleRate);
                    }
                }
            }
            catch (Exception e) when (!(e is FileNotFoundException))
            {
                throw new InvalidDataException("Cannot decode " + Path.GetFileName(file) + ": " + e.Message, e);
            }
            throw new InvalidDataException("Cannot decode " + Path.GetFileName(file) + ": not a WAV or MP3 file");
        }

        static AudioClip Read(string name, ISampleProvider provider, int channels, int rate)
        {
            var all = new List<float>();
            var buffer = new float[4096 * channels];
            int n;
            while ((n = provider.Read(buffer.AsSpan())) > 0)
                for (int i = 0; i < n; i++) all.Add(buffer[i]);
            return new AudioClip(name, all.ToArray(), channels, rate);
        }

        /// <summary>One channel at the given rate (the microphone's format): channels mixed, nearest sample taken.</summary>
        internal float[] Mono(int toRate)
        {
            int count = rate == 0 ? 0 : (int)((long)frames * toRate / rate);
            var mono = new float[count];
            for (int i = 0; i < count; i++)
            {
                long frame = Math.Min(frames - 1, (long)i * rate / toRate);
                float sum = 0;
                for (int c = 0; c < channelCount; c++) sum += data[frame * channelCount + c];
                mono[i] = sum / channelCount;
            }
            return mono;
        }
    }

    /// <summary>
    /// Plays a clip on the simulated clock: timeSamples advances with Time.timeAsDouble while playing, and playing
    /// stops (back to sample 0) at the clip's end.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        bool playing;
        int position;       // frame where playing started, or where it stands when not playing
        double startedAt;   // Time.timeAsDouble at that frame

        public bool isPlaying { get { Advance(); return playing; } }

        public int timeSamples { get { Advance(); return playing ? Current() : position; } }

        /// <summary>Plays from the current position (where Pause left it, or 0); a playing source starts over.</summary>
        public void Play()
        {
            Advance();
            if (clip == null || clip.samples == 0) { Debug.LogWarning("AudioSource " + name + ": no clip to play"); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (playing) position = 0;
            startedAt = Time.timeAsDouble;
            playing = true;
        }

        public void Pause()
        {
            Advance();
            if (!playing) return;
            position = Current();
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            position = 0;
        }

        int Current()
        {
            long frames = position + (long)Math.Floor((Time.timeAsDouble - startedAt) * clip.frequency + 1e-6);
            return (int)Math.Min(frames, clip.samples);
        }

        /// <summary>Ends play at the clip's end, or when the clip, the component or its object went away.</summary>
        void Advance()
        {
            if (!playing) return;
            if (clip == null || clip.samples == 0 || !isActiveAndEnabled) { Stop(); return; }
            if (Current() >= clip.samples) Stop();
        }
    }

    /// <summary>Unity's old download class, for file:// addresses: the file is read at once (a coroutine's yield
    /// on it resumes on the next frame). GetAudioClip decodes WAV and MP3.</summary>
    public class WWW : IDisposable
    {
        public readonly string url;
        public readonly string error;
        readonly string file;

        public WWW(string url)
        {
            this.url = url;
            if (url == null || !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { error = "Only file:// addresses can be fetched here: " + url; return; }
            file = url.Substring("file://".Length);
            if (!File.Exists(file)) file = Uri.UnescapeDataString(file);
            if (!File.Exists(file)) error = "Couldn't open file " + file;
        }

        /// <summary>The decoded clip; a file that cannot be read or decoded gives an empty clip (error logged), as
        /// Unity gives a clip that does not play.</summary>
        public AudioClip GetAudioClip()
        {
            if (error == null)
            {
                try { return AudioClip.Decode(file); }
                catch (Exception e) { Debug.LogError(e.Message); }
            }
            else Debug.LogError(error);
            return new AudioClip { name = Path.GetFileNameWithoutExtension(file ?? url ?? "") };
        }

        /// <summary>The file is read whole by GetAudioClip, so nothing is left open to release.</summary>
        public void Dispose() { }
    }

    /// <summary>
    /// One microphone. Start returns a clip of lengthSec seconds whose sound is the WAV file named by
    /// StandInSettings.MicrophoneFile (mixed to one channel at the asked rate) heard once from the moment of Start,
    /// then silence; with no file set, silence. GetPosition is the recording position on the simulated clock.
    /// </summary>
    public static class Microphone
    {
        public const string DeviceName = "Built-in Microphone";

        class Recording { public AudioClip clip; public double startedAt; public bool loop; }
        static Recording recording;

        static Microphone() { Engine.Reset += () => recording = null; }

        public static string[] devices { get { return new[] { DeviceName }; } }

        public static AudioClip Start(string device, bool loop, int lengthSec, int frequency)
        {
            if (!Known(device)) { Debug.LogError("Microphone " + device + " not found"); return null; }
            float[] sound = new float[0];
            string file = StandInSettings.MicrophoneFile;
            if (!string.IsNullOrEmpty(file))
            {
                try { sound = AudioClip.Decode(file).Mono(frequency); }
                catch (Exception e) { Debug.LogError("Microphone: " + e.Message); }
            }
            var clip = new AudioClip("Microphone", sound, 1, frequency, (int)Math.Min(int.MaxValue, (long)lengthSec * frequency));
            recording = new Recording { clip = clip, startedAt = Time.timeAsDouble, loop = loop };
            return clip;
        }

        /// <summary>The sample the recording has reached (wrapping when looping); 0 when not recording.</summary>
        public static int GetPosition(string device)
        {
            if (recording == null || !Known(device)) return 0;
            long p = Position();
            return (int)(recording.loop ? p % recording.clip.samples : Math.Min(p, recording.clip.samples));
        }

        public static void End(string device)
        {
            if (Known(device)) recording = null;
        }

        static long Position()
        {
            return (long)Math.Floor((Time.timeAsDouble - recording.startedAt) * recording.clip.frequency + 1e-6);
        }

        static bool Known(string device) { return string.IsNullOrEmpty(device) || device == DeviceName; }
    }
}
