/*
 * Loops a cursor hint that presses the attached block and drags it west by twice the block's
 * scale. Each drag spawns a shadow copy of the block that slides the same way. The loop repeats
 * until the grid reports a move that can be undone. At that point Update destroys the cursor, and
 * OnDisable and OnDestroy remove any shadow still alive.
 */
using System.Collections;
using UnityEngine;

public class DragCursorTutorial : TutorialObject {
	public float InitialAppearanceDelay;
	public float ClickAnimationTime;
	public float ClickWaitTime;
	public float DragAnimationTime;
	
	public DragTutorialShadow DragShadowPrefab;

	private GameObject dragShadowInstance;
	private Direction dragDirection = Direction.West;

	private GridManager grid;
	private SpriteRenderer spriteRenderer;
	private Vector3 initialPosition;
	private Vector3 clickPosition;
	private Vector3 dragPosition;

	private void OnEnable() {
		grid = GameObject.Find("Grid").GetComponent<GridManager>();
		spriteRenderer = GetComponent<SpriteRenderer>();
		StartCoroutine(AnimationCoroutine());
	}

	private void OnDisable() {
		if (dragShadowInstance != null) {
			Destroy(dragShadowInstance);
		}
	}

	private void Update() {
		if (grid.CanUndo()) {
			DestroyImmediate(gameObject);
		}
	}

	private IEnumerator AnimationCoroutine() {
		// The cursor stays hidden through the initial delay, and positions are read from the
		// attached block only after it.
		spriteRenderer.enabled = false;
		yield return new WaitForSeconds(InitialAppearanceDelay);
		
		transform.localScale = AttachedBlock.transform.localScale;
		clickPosition = AttachedBlock.transform.position;
		// The start point is offset from the block centre by a quarter of the block's scale on
		// each axis.
		initialPosition = clickPosition + (transform.localScale * 0.25f);
		Vector3 moveVector = (dragDirection.UnitVector * transform.localScale.x * 2);
		dragPosition = clickPosition + moveVector;

		transform.position = initialPosition;
		spriteRenderer.enabled = true;

		while (!grid.CanUndo()) {
			transform.position = initialPosition;
			float totalTime = 0;
			// Each frame moves a share of the path in proportion to deltaTime. The snap after the
			// loop removes any overshoot from the last frame.
			while (totalTime < ClickAnimationTime) {
				yield return null;
				totalTime += Time.deltaTime;
				transform.position += (clickPosition - initialPosition) * Time.deltaTime / ClickAnimationTime;
			}
			transform.position = clickPosition;
			yield return new WaitForSeconds(ClickWaitTime);

			// A new shadow is spawned each cycle, and the next cycle waits until that shadow has
			// destroyed itself.
			dragShadowInstance = (GameObject) Instantiate(DragShadowPrefab.gameObject);
			DragTutorialShadow shadowScript = dragShadowInstance.GetComponent<DragTutorialShadow>();
			shadowScript.SetObjectToShadow(AttachedBlock.gameObject);
			shadowScript.DirectionToMove = dragDirection;

			totalTime = 0;
			while (totalTime < DragAnimationTime) {
				yield return null;
				totalTime += Time.deltaTime;
				transform.position += (dragPosition - clickPosition) * Time.deltaTime / DragAnimationTime;
			}
			transform.position = dragPosition;
			while (dragShadowInstance != null) {
				yield return null;
			}
		}
	}

	private void OnDestroy() {
		if (dragShadowInstance != null) {
			Destroy(dragShadowInstance);
		}
	}
}
