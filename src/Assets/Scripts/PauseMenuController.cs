/*
 * Tracks which pause-menu option was picked in CurrentChoice: the buttons set it, and opening the
 * menu clears it. Opening and closing toggle the child Animator's "Active" flag. The Android back
 * and menu buttons resume only while the options screen is closed. Options hides this panel, waits
 * for the options menu to finish, then reopens the panel unless the choice became Resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PauseMenuController : MonoBehaviour {

	public enum Choice {None, Resume, Restart, Menu};

	public Choice CurrentChoice { get; private set; }

	public OptionsMenuController OptionsMenu;
	public LevelNumberText GameLevelNumber;
	public LevelNumberText PauseLevelNumber;

	/// <summary>
	/// Cleared while the options menu is open, so back and menu presses there do not resume through
	/// this controller.
	/// </summary>
	private bool shouldUpdate = true;


	void Start() {

		ResetController();
	}


	void Update() {

		if (shouldUpdate) {
			if (Utilities.GetAndroidBack() || Utilities.GetAndroidMenu()) {
				Resume();
			}
		}
	}


	/// <summary>
	/// Copies the level and pack number from the in-game display into the pause panel.
	/// </summary>
	public void ResetController() {

		CurrentChoice = Choice.None;
		PauseLevelNumber.SetLevelNumber (GameLevelNumber.LevelNumber, GameLevelNumber.PackNumber);
	}


	public void OpenMenu()
	{
		ResetController ();
		StartCoroutine (OpenMenuCoroutine ());
	}

	private IEnumerator OpenMenuCoroutine()
	{
		yield return null;  // one-frame delay so transition animation has a chance to kick off
		Animator canvasAnimator = GetComponentInChildren<Animator>();
		if (canvasAnimator != null) {
			canvasAnimator.SetBool("Active", true);
		} else {
			Debug.LogError("Canvas animator = " + canvasAnimator);
		}
	}

	public void CloseMenu() {

		Animator anim = GetComponentInChildren<Animator>();
		anim.SetBool("Active", false);
	}


	public void Resume() {

		AudioManager.Singleton.PlaySoundPitchVariant (AudioManager.Singleton.MenuButton);
		CurrentChoice = Choice.Resume;
		// Resume also ends the options menu, which ends the wait in OptionsCoroutine.
		OptionsMenu.EndMenu ();
	}

	public void Restart() {

		AudioManager.Singleton.PlaySoundPitchVariant (AudioManager.Singleton.MenuButton);
		CurrentChoice = Choice.Restart;
	}

	public void Menu() {

		AudioManager.Singleton.PlaySoundPitchVariant (AudioManager.Singleton.MenuButton);
		CurrentChoice = Choice.Menu;
	}

	public void Options() {

		AudioManager.Singleton.PlaySoundPitchVariant (AudioManager.Singleton.MenuButton);
		StartCoroutine (OptionsCoroutine ());
	}

	private IEnumerator OptionsCoroutine() {

		CloseMenu ();
		yield return new WaitForSeconds (0.3f);
		OptionsMenu.gameObject.SetActive (true);
		OptionsMenu.BeginMenu();
		shouldUpdate = false;
		while (!OptionsMenu.IsDone()) {
			yield return null;
		}
		shouldUpdate = true;
		yield return new WaitForSeconds (0.3f);
		// Reopens the pause panel after options unless Resume was chosen during it.
		if (CurrentChoice != Choice.Resume) {
			OpenMenu ();
		}
	}

}
