// Stand-in for Unity's audio, kept as data: AudioClip (name, length, blank samples: the placeholder for missing
// sounds), AudioSource (clip, volume, Play/Stop/PlayOneShot, isPlaying for the clip's length), AudioListener.
using System;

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
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        [NonSerialized] float playingUntil = -1f;

        /// <summary>The last clip this source played, and at what volume (what a listener would have heard).</summary>
        public AudioClip lastPlayed { get; private set; }
        public float lastVolume { get; private set; }

        public bool isPlaying => Time.time < playingUntil;
        public void Play()
        {
            if (clip == null) return;
            lastPlayed = clip; lastVolume = volume;
            playingUntil = loop ? float.PositiveInfinity : Time.time + clip.length;
        }
        public void Stop() => playingUntil = -1f;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            lastPlayed = clip; lastVolume = volume * volumeScale;
            playingUntil = Math.Max(playingUntil, Time.time + clip.length);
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
        // Every clip is blank, so the spectrum heard is silence.
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
    }
}
