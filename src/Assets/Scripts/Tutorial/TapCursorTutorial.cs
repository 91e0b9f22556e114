/*
 * Loops a cursor that glides onto a block, holds, hides and repeats, as a hint to tap it. Setup
 * waits for the first Update after OnEnable. It runs the overridable InitializeDrawPositions,
 * records the shared check position and starts the loop. Subclasses retarget the cursor through
 * InitializeDrawPositions and pause it through IsVisible. Within a cycle, the cursor is drawn only
 * while the attached block stays at the position recorded for the current level.
 */
using System.Collections;
using UnityEngine;

// Echos the AttachedBlock's position. This is on a daughter so it doesn't muddle with the sorting order.
public class TapCursorTutorial : TutorialObject {
	public float InitialAppearanceDelay;
	public float ClickAnimationTime;
	public float ClickWaitTime;
	public float ClickInvisibleTime;

	protected Vector3 initialPosition;
	protected Vector3 clickPosition;
	protected GridManager grid;

	private SpriteRenderer spriteRenderer;

	/// <summary>
	/// Reset by each OnEnable, so enabling the object again reruns setup on the next Update.
	/// </summary>
	private bool shouldStart = true;

    /// <summary>
    /// Static, so these are shared across all instances, including subclasses, and reset only when
    /// the level name changes.
    /// </summary>
    protected static string _currentLevel;
    protected static Vector3 _checkPosition;

	protected virtual void OnEnable() {
		spriteRenderer = GetComponent<SpriteRenderer>();
		grid = GameObject.Find("Grid").GetComponent<GridManager>();
		spriteRenderer.enabled = false;
		shouldStart = true;
	}

	protected virtual void InitializeDrawPositions() {
		transform.localScale = AttachedBlock.transform.localScale;
		clickPosition = AttachedBlock.transform.position;
		initialPosition = clickPosition + (transform.localScale * 0.25f);
	}

	protected virtual void Update() {
		if (shouldStart) {
			shouldStart = false;	// once is plenty
			InitializeDrawPositions();
			InitializeCheckPosition();
			StartCoroutine(AnimationCoroutine());
		}
	}

    private void InitializeCheckPosition() {
		if (_currentLevel != grid.CurrentLevelName) {
			_checkPosition = AttachedBlock.transform.position;
			_currentLevel = grid.CurrentLevelName;
		}
    }

	private IEnumerator AnimationCoroutine() {
		spriteRenderer.enabled = false;
		yield return new WaitForSeconds(InitialAppearanceDelay);

		for (;;) {
			// Visibility is checked once per cycle, before the cursor reappears.
			while (!IsVisible()) {
				yield return null;
			}

		    // The cursor is shown only if the attached block has not left its recorded spot. It
		    // still moves while hidden.
		    spriteRenderer.enabled = AttachedBlock.transform.position == _checkPosition;

			transform.position = initialPosition;

			float totalTime = 0;
			while (totalTime < ClickAnimationTime) {
				yield return null;
				totalTime += Time.deltaTime;
				transform.position += (clickPosition - initialPosition) * Time.deltaTime / ClickAnimationTime;
			}
			transform.position = clickPosition;
			yield return new WaitForSeconds(ClickWaitTime);

			spriteRenderer.enabled = false;
			// Hidden for ClickInvisibleTime before the next cycle.
			yield return new WaitForSeconds(ClickInvisibleTime);
		}
	}

	protected virtual bool IsVisible() {
		return true;
	}
}
