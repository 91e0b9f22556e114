/*
 * Draws a hint at twice the attached block's scale, shifted by one block scale, and runs its
 * animation only while the grid reports a move that can be undone.
 */
using UnityEngine;

// To be attached to the rug dirt tutorial's child.
public class RugDirtTutorial : TutorialObject {
	private Animator animator;
	private GridManager grid;
	
	private void Start() {
		transform.position = AttachedBlock.transform.position + AttachedBlock.transform.localScale;
		transform.localScale = AttachedBlock.transform.localScale * 2;

		grid = GameObject.Find("Grid").GetComponent<GridManager>();
		animator = GetComponent<Animator>();
		animator.enabled = false;
	}

	private void Update() {
		bool shouldBeEnabled = grid.CanUndo();
		if (animator.enabled != shouldBeEnabled) {
			animator.enabled = shouldBeEnabled;
		}
	}
}
