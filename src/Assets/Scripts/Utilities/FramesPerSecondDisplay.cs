/*
 * When DisplayFPS is on, averages the frame rate of each frame over UpdateInterval seconds and
 * shows it with two decimals in a box near the top right.
 */
using UnityEngine;

public class FramesPerSecondDisplay : MonoBehaviour {

    public bool DisplayFPS = false;
	public float UpdateInterval;

	private float timeLeft;
	private float accumulatedFPS;
	private float accumulatedFrames;

	private Rect displayRect;
    private string displayString = string.Empty;

	void Start ()
	{
		timeLeft = UpdateInterval;
		// Sized once from the screen dimensions at start.
		displayRect = new Rect(Screen.width * 0.75f, Screen.height * 0.05f, Screen.width * 0.15f, Screen.height * 0.05f);
	}

	void Update ()
	{
        if (!DisplayFPS)
            return;

		timeLeft -= Time.deltaTime;
		// Dividing timeScale by the scaled deltaTime undoes time scaling. At timeScale 0.5 and 60
		// real frames a second, 0.5 / 0.00833 gives 60.
		accumulatedFPS += Time.timeScale / Time.deltaTime;
		++accumulatedFrames;
		
		if(timeLeft <= 0.0f)
		{
			var fps = accumulatedFPS / accumulatedFrames;
			displayString = string.Format("{0:F2}", fps);
			timeLeft = UpdateInterval;
			accumulatedFPS = 0.0f;
			accumulatedFrames = 0;
		}
	}
	
	void OnGUI()
	{
        if (!DisplayFPS)
            return;

		GUI.TextArea(displayRect, displayString);
	}
}
