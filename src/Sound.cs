/*
 * Inspector-editable entry naming one audio clip with its 0 to 1 volume and loop flag; its
 * AudioSource is hidden from the Inspector.
 */
using UnityEngine.Audio;
using UnityEngine;

[System.Serializable]
public class Sound {

    public string name;

    [HideInInspector]
    public AudioSource source;

    public AudioClip clip;

    [Range(0f, 1f)]
    public float volume;

    public bool loop;
}
