/*
 * Places an animated hint just above the attached block and shows it only while that block sits
 * where it was when the level was first seen. The level name and check position are static and
 * shared by every instance. They are recorded only when the level name changes.
 */
using UnityEngine;

// To be attached to the dust push tutorial's child.
public class DustPushTutorial : TutorialObject {	
	private SpriteRenderer spriteRenderer;
	private Animator animator;

	protected static string _currentLevel;
	protected static Vector3 _checkPosition;

	private void Start() {
		transform.position = AttachedBlock.transform.position + Vector3.up * (0.15f * AttachedBlock.transform.localScale.y);

		var grid = GameObject.Find("Grid").GetComponent<GridManager>();
		// Reloading the same level keeps the first recorded position.
		if (grid != null && grid.CurrentLevelName != _currentLevel) {
			_checkPosition = AttachedBlock.transform.position;
			_currentLevel = grid.CurrentLevelName;
		} else if (grid == null) {
            Debug.LogError("DustPushTutorial could not find Grid.");
        }
		
		animator = GetComponent<Animator>();
		animator.enabled = false;

		spriteRenderer = GetComponent<SpriteRenderer>();
		spriteRenderer.enabled = false;
	}

	private void Update() {
		if (AttachedBlock != null && animator != null && spriteRenderer != null) {
			// Unity's Vector3 equality allows a tiny tolerance, so small float drift still counts
			// as the same spot.
			bool shouldTurnOn = (AttachedBlock.transform.position == _checkPosition);
			if (animator.enabled != shouldTurnOn) {
				animator.enabled = shouldTurnOn;
				spriteRenderer.enabled = shouldTurnOn;
			}
		}
	}
}
