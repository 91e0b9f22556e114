/*
 * Base options screen. It binds the music and sound sliders to the two audio managers' global
 * volumes, shows mute icons at zero, and writes slider values into GameState. It also switches
 * language and opens and closes through a child Animator via BeginMenu and EndMenu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class OptionsMenuController : MonoBehaviour 
{
	public Slider musicSlider;
	public Slider soundSlider;

	public Image musicMuteImage;
	public Image soundMuteImage;
	
    public Text LanguageText;

	private bool isDone;
	private bool isEnabled = false;

	/// <summary>
	/// Sliders start from the managers' current volumes. RefreshLanguage is virtual, so a
	/// subclass's override runs from here too.
	/// </summary>
	protected virtual void Start()
	{
		musicSlider.value = MusicManager.Singleton.GlobalVolumeMultiplier;
		soundSlider.value = AudioManager.Singleton.GlobalVolumeMultiplier;

		RefreshMuteStatus();

        RefreshLanguage();
	}
	
	/// <summary>
	/// Sets isEnabled so the next EndMenu runs its close sequence. Without a child Animator, only
	/// an error is logged.
	/// </summary>
	public void BeginMenu()
	{
		isDone = false;
		isEnabled = true;

		Animator anim = GetComponentInChildren<Animator>();

		if (anim != null)
		{
			anim.SetBool("Active", true);
		}
		else
		{
			Debug.LogError("Canvas animator = " + anim);
		}
	}
	
	public bool IsDone()
	{
		return isDone;
	}

	public void SaveCurrentSettings()
	{
		GameState.Singleton.MusicVolume = musicSlider.value;
		GameState.Singleton.SoundVolume = soundSlider.value;
		GameState.Singleton.Save();
	}

	/// <summary>
	/// Only acts after BeginMenu; a repeated call, or one without BeginMenu, just leaves isEnabled
	/// false. Settings are saved, the animator is told to close, and the object is deactivated 0.3
	/// s later so the close animation can play.
	/// </summary>
	public void EndMenu()
	{
		if (isEnabled)
		{
	        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
	        SaveCurrentSettings();
	        Animator anim = GetComponentInChildren<Animator>();
			anim.SetBool("Active", false);
			
			isDone = true;
			

			StartCoroutine(EndMenuCoroutine());
		}
		
		isEnabled = false;
	}
	
	private IEnumerator EndMenuCoroutine()
	{
		yield return new WaitForSeconds(0.3f);
		gameObject.SetActive(false);
	}

	public void SetMusicVolume(float vol)
	{
		MusicManager.Singleton.GlobalVolumeMultiplier = vol;
		RefreshMuteStatus();
	}

	public void SetSoundVolume(float vol)
	{
		AudioManager.Singleton.GlobalVolumeMultiplier = vol;
		RefreshMuteStatus();
	}

	private void RefreshMuteStatus()
	{
        // Exact zero comparison: an icon shows only when its slider sits at the 0 end.
        musicMuteImage.enabled = (musicSlider.value == 0f);
        soundMuteImage.enabled = (soundSlider.value == 0f);
	}

	protected virtual void RefreshLanguage()
	{
		LanguageText.text = LocalizationManager.GetString(DBSString.OptionsLanguage);
	}

    public void SetLanguageEnglish()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        LocalizationManager.SetLanguage(DBSLanguage.English);

        RefreshLanguage();
    }

    public void SetLanguageFrench()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        LocalizationManager.SetLanguage(DBSLanguage.French);

        RefreshLanguage();
    }

    public void SetLanguageSpanish()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        LocalizationManager.SetLanguage(DBSLanguage.Spanish);

        RefreshLanguage();
    }
}
