/*
 * Plays the game's sound effects and loops through one persistent object reached via Singleton.
 * Awake keeps the first instance across scene loads, loads the saved game state, applies its sound
 * volume, and adds two AudioSources: one for plain one-shots and one whose pitch is randomized on
 * each play. Each looping sound gets its own AudioSource, kept in loopingSources from its start
 * until it is stopped, so the volume setter can rescale loops that are already playing. Every play
 * scales the sound's own Volume by the global multiplier and skips sounds marked Mute.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{

    private static AudioManager _singleton;

    /// <summary>
    /// Multiply all sound volumes by this number
    /// </summary>
    private float _globalVolumeMultiplier = 1f;

    /// <summary>
    /// Setting it also rescales running loops at once: a loop with Volume 0.8 and a new multiplier
    /// of 0.5 plays at 0.4. One-shots already started keep their volume, and later plays read the
    /// new value.
    /// </summary>
    public float GlobalVolumeMultiplier
    {
        get { return _globalVolumeMultiplier; }
        set { _globalVolumeMultiplier = value;
            foreach (KeyValuePair<SoundAndVolume, AudioSource> loop in loopingSources)
                loop.Value.volume = loop.Key.Volume * _globalVolumeMultiplier;
        }
    }

    public SoundAndVolume UndoButton;
    public SoundAndVolume UndoButtonLast;
    public SoundAndVolume MenuButton;

    public SoundAndVolume FallInPitSound;
    public SoundAndVolume FallInFamiliarPitSound;
    public SoundAndVolume FallDing;

    public SoundAndVolume BroomMoves;
    public SoundAndVolume BroomHitsWall;
    public SoundAndVolume ToggleWall;

    public SoundAndVolume MagnetLoopSoft;
    public SoundAndVolume MagnetLoop;
    public SoundAndVolume MagnetPickup;
    public SoundAndVolume MagnetSwitch1;
    public SoundAndVolume MagnetSwitch2;

    public SoundAndVolume MonsterSpitSound;
    public SoundAndVolume MonsterEatSound;
    public SoundAndVolume FamiliarSwapSound;

    public SoundAndVolume Dirt1;
    public SoundAndVolume Dirt12;
    public SoundAndVolume Dirt123;
    public SoundAndVolume Dirt2;
    public SoundAndVolume Dirt23;
    public SoundAndVolume Dirt3;

    private const float PitchVariance = 0.05f;

    /// <summary>
    /// Logs an error but still returns null when no instance has woken yet.
    /// </summary>
    public static AudioManager Singleton
    {
        get
        {
            if (Equals(_singleton, null))
                Debug.LogError("Tried to get AudioManager singleton before it was instantiated in the scene.");
            return _singleton;
        }
    }

    private AudioSource oneShotSource;
    private AudioSource pitchVariantSource;

    /// <summary>
    /// Keyed by SoundAndVolume reference; an entry exists from StartLoopingSound until that loop is
    /// stopped.
    /// </summary>
    private Dictionary<SoundAndVolume, AudioSource> loopingSources = new Dictionary<SoundAndVolume, AudioSource>();

    void Awake()
    {
        if (Equals(_singleton, null)) {
            _singleton = this;
            DontDestroyOnLoad(this);
        }
        else if (!this.Equals(_singleton)) {
            //kill self (make sure only one is in the game)
            Destroy(this.gameObject);
        }

        GameState.Singleton.Load();

        //Update sound pref here
        GlobalVolumeMultiplier = GameState.Singleton.SoundVolume;

        //One source for plain one-shots, one whose pitch is changed for the pitch variants
        oneShotSource = gameObject.AddComponent<AudioSource>();
        pitchVariantSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlaySound(SoundAndVolume sound)
    {
        if (sound.Mute)
            return;

        oneShotSource.PlayOneShot(sound.Sound, sound.Volume * GlobalVolumeMultiplier);
    }

    public void PlaySoundPitchVariant(SoundAndVolume sound)
    {
        if (sound.Mute)
            return;

        // A variance of 0.05 gives a pitch between 0.95 and 1.05, and the separate source leaves
        // oneShotSource at its normal pitch.
        pitchVariantSource.pitch = Random.Range(1f - PitchVariance, 1f + PitchVariance);
        pitchVariantSource.PlayOneShot(sound.Sound, sound.Volume * GlobalVolumeMultiplier);
    }

    //Starts the loop from the beginning, even if it was already looping
    public void StartLoopingSound(SoundAndVolume sound)
    {
        if (sound.Mute)
            return;

        AudioSource source;
        if (!loopingSources.TryGetValue(sound, out source))
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = sound.Sound;
            source.loop = true;
            loopingSources.Add(sound, source);
        }

        source.volume = sound.Volume * GlobalVolumeMultiplier;
        source.Stop();
        source.Play();
    }

    /// <summary>
    /// Unlike StartLoopingSound, this keeps a loop that is already running at its current position
    /// instead of restarting it.
    /// </summary>
    public void StartOrContinueLoopingSound(SoundAndVolume sound)
    {
        if (loopingSources.ContainsKey(sound))
            return;

        StartLoopingSound(sound);
    }

    public void StopLoopingSound(SoundAndVolume sound)
    {
        AudioSource source;
        if (!loopingSources.TryGetValue(sound, out source))
            return;

        source.Stop();
        // Removing both the component and the entry lets a later start create a fresh source.
        Destroy(source);
        loopingSources.Remove(sound);
    }

    public void StopAllLoopingSounds()
    {
        foreach (AudioSource source in loopingSources.Values)
        {
            source.Stop();
            Destroy(source);
        }
        // Cleared after the loop, since the dictionary cannot change while it is being enumerated.
        loopingSources.Clear();
    }
}
