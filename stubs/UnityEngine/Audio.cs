// Stand-in for Unity's audio, kept as data: AudioClip (name, length, samples, blank for the missing sounds),
// AudioSource (clip, volume, Play/Stop/PlayOneShot, isPlaying for the clip's length), AudioListener (the spectrum of what
// the playing sources play).
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [NonSerialized] float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool GetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(data, Math.Min(offsetSamples * channels, data.Length), buffer, 0, Math.Min(buffer.Length, data.Length - Math.Min(offsetSamples * channels, data.Length)));
            return true;
        }
        public bool SetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(buffer, 0, data, offsetSamples * channels, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }
        // Sample i of a channel (the last one if the clip has fewer); silence outside the clip.
        internal float Sample(int i, int channel) => i >= 0 && i < samples ? data[i * channels + Math.Min(channel, channels - 1)] : 0f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        [NonSerialized] float playingUntil = -1f, playStart, shotStart, shotVolume;
        [NonSerialized] AudioClip playing, shot; // what Play started and the latest one-shot

        /// <summary>The last clip this source played, and at what volume (what a listener would have heard).</summary>
        public AudioClip lastPlayed { get; private set; }
        public float lastVolume { get; private set; }

        public bool isPlaying => Time.time < playingUntil;
        public void Play()
        {
            if (clip == null) return;
            lastPlayed = playing = clip; lastVolume = volume; playStart = Time.time;
            playingUntil = loop ? float.PositiveInfinity : Time.time + clip.length;
        }
        public void Stop() { playingUntil = -1f; playing = shot = null; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            lastPlayed = shot = clip; lastVolume = shotVolume = volume * volumeScale; shotStart = Time.time;
            playingUntil = Math.Max(playingUntil, Time.time + clip.length);
        }
        // What this source plays on a channel at time t: the clip Play started (looped or not) and the latest one-shot.
        internal float Sample(float t, int channel) => !isPlaying ? 0f
            : Sample(playing, playStart, volume, loop, t, channel) + Sample(shot, shotStart, shotVolume, false, t, channel);
        static float Sample(AudioClip clip, float start, float volume, bool loop, float t, int channel)
        {
            if (clip == null || clip.samples == 0) return 0f;
            int i = (int)Math.Floor((t - start) * clip.frequency);
            return volume * clip.Sample(loop ? (i % clip.samples + clip.samples) % clip.samples : i, channel);
        }

        internal override void OnLive(bool live) { if (live && playOnAwake) Play(); else if (!live) Stop(); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip == null ? 0f : clip.length);
        }
    }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioListener : Behaviour
    {
        const int OutputRate = 48000;

        /// <summary>The magnitudes of what the playing sources play from this moment, mixed at the output rate over twice as
        /// many samples as bins: a plain discrete Fourier transform, with a rectangular window whatever the one asked.</summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length * 2;
            var sources = Object.FindObjectsOfType<AudioSource>().Where(s => s.isActiveAndEnabled && s.isPlaying).ToArray();
            var mix = new float[n];
            for (int j = 0; j < n; j++)
                foreach (var source in sources) mix[j] += source.Sample(Time.time + (float)j / OutputRate, channel);
            for (int k = 0; k < samples.Length; k++)
            {
                double re = 0, im = 0;
                for (int j = 0; j < n; j++)
                {
                    double angle = 2 * Math.PI * k * j / n;
                    re += mix[j] * Math.Cos(angle);
                    im -= mix[j] * Math.Sin(angle);
                }
                samples[k] = (float)(Math.Sqrt(re * re + im * im) / n);
            }
        }
    }
}
