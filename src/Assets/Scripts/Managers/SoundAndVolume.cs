/*
 * An inspector-editable clip with its own volume and a mute flag.
 */
using UnityEngine;

[System.Serializable]
public class SoundAndVolume
{
    public AudioClip Sound;
    public float Volume = 1f;
    public bool Mute;
}
