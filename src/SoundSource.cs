/*
 * Creates one AudioSource per configured Sound at Awake, then plays, stops or queries them by
 * name.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class SoundSource : MonoBehaviour {
    public Sound[] sounds;

    float volume;

    void Awake() {

        foreach(Sound s in sounds) { 
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;
            s.source.volume = s.volume * volume;
            s.source.loop = s.loop;
        }
    }

    public void Play(string name) {
        AudioSource soundSource = GetSoundSource(name);

        if (soundSource) {
            soundSource.Play();
        }
    }

    public void Stop(string name) {
        AudioSource soundSource = GetSoundSource(name);

        if (soundSource && soundSource.isPlaying) {
            soundSource.Stop();
        }
    }

    /// <summary>
    /// Scales each sound's own volume by the factor. For example, a sound at 0.8 with factor 0.5
    /// plays at 0.4. The sources must already exist from Awake.
    /// </summary>
    public void ChangeVolume(float volume) {
        foreach (Sound s in sounds) {
            s.source.volume = s.volume * volume;
        }
    }

    public bool IsSoundPlaying(string name) {
        AudioSource soundSource = GetSoundSource(name);
        return soundSource && soundSource.isPlaying;
    }

    /// <summary>
    /// Finds the first Sound with a matching name. An unknown name logs a warning and returns null,
    /// which Play and Stop ignore and IsSoundPlaying reports as false.
    /// </summary>
    AudioSource GetSoundSource(string name) {
        Sound s = Array.Find(sounds, sound => sound.name == name);
        if (s == null) {
            Debug.LogWarning("Sound " + name + " not found!");
            return null;
        }

        return s.source;
    }
}
