// Stand-in for Unity's audio: AudioSource keeps its playing state against game time, AudioClip its
// length; no sound is output. UnityEngine.Audio holds the mixer types the scripts import.
namespace UnityEngine {
    public sealed class AudioClip : Object {
        internal AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Seconds: samples per channel over the frequency.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        [System.NonSerialized] bool playing, paused;
        [System.NonSerialized] float startedAt, pausedAt;

        /// <summary>True from Play until Stop, or until a non-looping clip's length (over pitch) of
        /// game time has passed.</summary>
        public bool isPlaying {
            get {
                if (!playing || paused) return false;
                if (loop || clip is null || clip.length <= 0 || pitch == 0) return true;
                if (Time.time - startedAt < clip.length / System.Math.Abs(pitch)) return true;
                return playing = false;
            }
        }
        public void Play() { playing = true; paused = false; startedAt = Time.time; }
        public void Stop() { playing = paused = false; }
        public void Pause() { if (isPlaying) { paused = true; pausedAt = Time.time; } }
        public void UnPause() { if (paused) { paused = false; startedAt += Time.time - pausedAt; } }
    }
}

namespace UnityEngine.Audio {
    public class AudioMixer : Object { }
    public class AudioMixerGroup : Object { }
}
