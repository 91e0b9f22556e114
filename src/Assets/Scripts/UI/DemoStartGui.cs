/*
 * Start screen that waits for a click, fades to black, loads the main scene and fades back in. The
 * screen-sized texture drawn in OnGUI is tinted by fadeColor, which the coroutine animates. The
 * tint starts clear, so nothing covers the screen until a click.
 */
using UnityEngine;
using System.Collections;

public class DemoStartGui : MonoBehaviour {

	public const string StartLevelPreference = "Starting Level";
	
	public Texture2D BackgroundImage;

	private Texture2D fadeImage;

	public float TotalFadeTime;

	private Color fadeColor = Color.clear;
	private GUIStyle backgroundStyle;
	private bool isStarting = false;

	void Start () {
		Application.targetFrameRate = 60;
		fadeImage = BackgroundImage;

		MusicManager.Singleton.PlayMusic(MusicManager.Singleton.MenuMusic);
	}
	
	void OnGUI () {
		Rect scaledBackgroundLoc = new Rect(0, 0, Screen.width, Screen.height);

		GUI.color = fadeColor;
		GUI.depth = 1000;
		GUI.DrawTexture(scaledBackgroundLoc, fadeImage);

	}

	void Update() {
		// A click is accepted only while fully faded out and not already starting. isStarting
		// stays true through the scene change, so holding the button does not start a second fade.
		if(Input.GetMouseButton(0) && fadeColor == Color.clear && !isStarting) {
			isStarting = true;
			AudioManager.Singleton.PlaySound(AudioManager.Singleton.MenuButton);
			StartCoroutine(StartGameCoroutine());
		}
		if(Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Menu)) {
			Application.Quit();
		}
	}

	private IEnumerator StartGameCoroutine() {
		float time = 0;
		// TotalFadeTime is split evenly, e.g. 2 seconds gives 1 second fading to black and 1
		// second fading back.
		float eachFadeTime = TotalFadeTime / 2;
		while(time < eachFadeTime) {
			fadeColor = Color.Lerp(Color.clear, Color.black, time / eachFadeTime);
			yield return null;
			time += Time.deltaTime;
		}

		fadeColor = Color.black;
		yield return null;

		// The object must survive the scene load to finish the fade-in, and it destroys itself
		// once the tint is clear again. The start level preference is set to empty before main is
		// loaded.
		DontDestroyOnLoad(gameObject);
		PlayerPrefs.SetString(StartLevelPreference, string.Empty);
		Globals.LoadNextScene("main");

		yield return null;
		yield return null;
		yield return null;
		//Need to wait a couple of frams for the next level to load

		time = 0;
		while(time < eachFadeTime) {
			fadeColor = Color.Lerp(Color.black, Color.clear, time / eachFadeTime);
			yield return null;
			time += Time.deltaTime;
		}

		fadeColor = Color.clear;
		Destroy(gameObject);
	}
}
