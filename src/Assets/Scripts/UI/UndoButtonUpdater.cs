/*
 * Each frame enables the undo button when the grid can undo, and after a failed level pulses the
 * button's scale until emphasis is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class UndoButtonUpdater : MonoBehaviour {

	public GridManager Grid;

	private const float PulseAmount = 0.15f;
	private const float PulseSpeed = 6f;

	private Button button;
	private Vector3 normalScale;
	private bool emphasisPaused;
	private float pulseTime;

	void Start () {
		button = GetComponent<Button>();
		normalScale = transform.localScale;
	}

	void Update () {
		button.interactable = Grid.CanUndo();

		// after a failure, pulse the button to point the player at it
		if (Grid.IsFailed() && !emphasisPaused) {
			pulseTime += Time.deltaTime;
			// Scale swings between 1 and 1.15 times normal, and the absolute sine repeats about
			// every 0.52 seconds.
			transform.localScale = normalScale * (1f + PulseAmount * Mathf.Abs(Mathf.Sin(pulseTime * PulseSpeed)));
		} else {
			// Resetting the timer makes a later pulse start from normal size.
			pulseTime = 0f;
			transform.localScale = normalScale;
		}
	}

	public void PauseEmphasis () {
		emphasisPaused = true;
	}

	public void UnpauseEmphasis () {
		emphasisPaused = false;
	}
}
