// Stand-in for Unity's audio: AudioSource keeps its playing state against game time, AudioClip its
// length; no sound is output. UnityEngine.Audio holds a mixer type, so the scripts' import of it resolves.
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
        public bool loop;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float startedAt;

        /// <summary>True from Play until Stop, or until a non-looping clip's length (over pitch) of
        /// game time has passed.</summary>
        public bool isPlaying {
            get {
                if (!playing) return false;
                if (loop || clip is null || clip.length <= 0 || pitch == 0) return true;
                if (Time.time - startedAt < clip.length / System.Math.Abs(pitch)) return true;
                return playing = false;
            }
        }
        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop() { playing = false; }
    }
}

namespace UnityEngine.Audio {
    public class AudioMixer : Object { }
}
