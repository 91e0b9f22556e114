using UnityEngine;
using System.Collections;

/// <summary>
/// Plays music through two AudioSources and cross-fades by swapping which index is current. The
/// object needs at least two AudioSource components, because indexes 0 and 1 are both used.
/// </summary>
public class MusicManager : MonoBehaviour
{

    private static MusicManager _singleton;

    /// <summary>
    /// Multiply all music level volumes by this number
    /// </summary>
    private float _globalVolumeMultiplier = 1f;

    public float GlobalVolumeMultiplier
    {
        get { return _globalVolumeMultiplier; }
        // Only the current source is set here; a running fade reads the property each frame, so it
        // picks up the new value.
        set { _globalVolumeMultiplier = value;
            if (musicCurrentlyPlaying != null)
                audioSources[audInd].volume = musicCurrentlyPlaying.Volume * _globalVolumeMultiplier;
        }
    }

    public SoundAndVolume MenuMusic;
    public SoundAndVolume LevelMusic;

    private SoundAndVolume musicCurrentlyPlaying;

    public static MusicManager Singleton
    {
        get
        {
            if (Equals(_singleton, null))
                Debug.LogError("Tried to get MusicManager singleton before it was instantiated in the scene.");
            return _singleton;
        }
    }

    private int audInd = 0;
    private int otherIndex = 1;

    private AudioSource[] audioSources = new AudioSource[2];
    private int[] fadeCounts = new int[2];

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

        //Update music pref here
        GlobalVolumeMultiplier = GameState.Singleton.MusicVolume;

        //Fill audioSources array
        audioSources = GetComponents<AudioSource>();
    }

    public void PlayMusic(SoundAndVolume clip) {

        //Doesn't do anything if we're at the same clip
        if (musicCurrentlyPlaying == clip)
            return;

        //If the sound is muted, just stop all music
        if (clip.Mute) {
            // The return skips the assignment at the end, so musicCurrentlyPlaying stays null and
            // the next PlayMusic starts fresh.
            StopMusic(audInd);
            return;
        }

        //If nothing is playing already, start playing
        if (musicCurrentlyPlaying == null) {
            audioSources[audInd].clip = clip.Sound;
            audioSources[audInd].volume = 0f;
            audioSources[audInd].pitch = 1f;
            audioSources[audInd].Play();
            StartCoroutine(FadeHelper(clip, 1, true, audInd));
        }
        //Otherwise, cross fade from current to new clip, and assign the other index as the new source
        else {
            // The fade captures the index by value, so it keeps targeting the old source after the
            // swap below.
            StartCoroutine(FadeHelper(musicCurrentlyPlaying, 1, false, audInd));

            int other = audInd;
            audInd = otherIndex;
            otherIndex = other;

            audioSources[audInd].clip = clip.Sound;
            audioSources[audInd].volume = 0f;
            audioSources[audInd].pitch = 1f;
            audioSources[audInd].Play();
            // The increment in FadeHelper cancels any fade-out still running on this source from a
            // rapid earlier switch, so that stale fade cannot stop the new clip.
            StartCoroutine(FadeHelper(clip, 1, true, audInd));
            
        }

        musicCurrentlyPlaying = clip;
    }

    /// <summary>
    /// Clears musicCurrentlyPlaying only for the current index, so a finished fade-out on the old
    /// source leaves the new clip's state intact.
    /// </summary>
    void StopMusic(int audioIndex) {
        audioSources[audioIndex].Stop();
        if (audioIndex == audInd)
            musicCurrentlyPlaying = null;
    }

    public void PauseMusic()
    {
        var src = audioSources[audInd];
        if (src == null)
        {
            Debug.LogWarning("trying to pause null audio source");
            return;
        }

        src.Pause();
    }

    public void UnpauseMusic()
    {
        var src = audioSources[audInd];
        if (src == null)
        {
            Debug.LogWarning("trying to un-pause null audio source");
            return;
        }

        src.Play();
    }

    bool recentlyModifiedPitch;
    IEnumerator pitchFadingCoroutine;

    //Makes the music make a spooky sound instantaneously
    public void SetPitch(float pitch)
    {
        audioSources[audInd].pitch = pitch;
        recentlyModifiedPitch = true;
        //Also kill any currently running pitch fading coroutine
        if (pitchFadingCoroutine != null)
            StopCoroutine(pitchFadingCoroutine);
    }

    //Gradually transition the pitch
    public void FadePitch(float startPitch, float endPitch, float totalTime)
    {
        pitchFadingCoroutine = FadePitchHelper(startPitch, endPitch, totalTime);
        StartCoroutine(pitchFadingCoroutine);
    }

    IEnumerator FadePitchHelper(float startPitch, float endPitch, float totalTime)
    {
        audioSources[audInd].pitch = startPitch;
        // Cleared at the start so an earlier SetPitch does not end this fade immediately.
        recentlyModifiedPitch = false;
        float time = 0;
        while (!recentlyModifiedPitch && time < totalTime)
        {
            time += Time.deltaTime;
            audioSources[audInd].pitch = Mathf.Lerp(startPitch, endPitch, time / totalTime);
            yield return null;
        }
        audioSources[audInd].pitch = endPitch;
        if(!recentlyModifiedPitch)
            audioSources[audInd].pitch = endPitch;
        recentlyModifiedPitch = false;
    }

    /// <summary>
    /// Linear ramp, e.g. Volume 0.8, multiplier 0.5, 0.25 s into a 1 s fade-in gives 0.25 * 0.8 *
    /// 0.5 = 0.1.
    /// </summary>
    IEnumerator FadeHelper(SoundAndVolume soundToFade, float totalSeconds, bool ascending, int audioIndexToFade)
    {
        float maxVolume = soundToFade.Volume;
        //a newer fade on the same source takes over from this one
        int fadeNumber = ++fadeCounts[audioIndexToFade];

        float time = 0;
        while (time < totalSeconds)
        {
            time += Time.deltaTime;
            float currentVolume;

            //go from 0 to max
            if (ascending)
                currentVolume = time / totalSeconds * maxVolume;
            //go from max to 0
            else
                currentVolume = (1 - (time / totalSeconds)) * maxVolume;

            audioSources[audioIndexToFade].volume = currentVolume * GlobalVolumeMultiplier;
            yield return null;
            // Checked after the yield, so a fade started on this source during the frame makes
            // this one exit without touching the volume again.
            if (fadeNumber != fadeCounts[audioIndexToFade])
                yield break;
        }

        if (ascending)
            audioSources[audioIndexToFade].volume = maxVolume * GlobalVolumeMultiplier;
        else
        {
            audioSources[audioIndexToFade].volume = 0;
            StopMusic(audioIndexToFade);
        }
    }
}
