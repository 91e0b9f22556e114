/*
 * Copies a block's sprite, position and scale, then slides along DirectionToMove by
 * NumberOfTilesToMove times the block's x scale. It moves at MaxTilesPerSecond divided by
 * SlownessFactor, waits TimeBeforeDying and destroys itself. SetObjectToShadow must run before
 * Start, because Start reads the target's transform.
 */
using System.Collections;
using UnityEngine;

public class DragTutorialShadow : MonoBehaviour {
	public float NumberOfTilesToMove;
	public float TimeBeforeDying;
	public float SlownessFactor;
	public Direction DirectionToMove;
	
	private GameObject objectToShadow;
	private Vector3 positionDelta;

	private void Start() {
		transform.position = objectToShadow.transform.position;
		transform.localScale = objectToShadow.transform.localScale;
		
		positionDelta = (DirectionToMove.UnitVector * transform.localScale.x * NumberOfTilesToMove);
		
		StartCoroutine(AnimationCoroutine());
	}
	
	private IEnumerator AnimationCoroutine() {	
		float totalTime = 0;
		
		// If MaxTilesPerSecond were 8, a factor of 4 gives speed 2, so 2 tiles take a maxTime of 1
		// second.
		var speed = MovableBlock.MaxTilesPerSecond / SlownessFactor;
		var maxTime = NumberOfTilesToMove / speed;
		var finalPosition = transform.position + positionDelta;
		
		while (totalTime < maxTime) {
			yield return null;
			transform.position += positionDelta * Time.deltaTime / maxTime;
			totalTime += Time.deltaTime;
		}
		// Lands exactly on the end point, whatever the frame timing was.
		transform.position = finalPosition;
		yield return new WaitForSeconds(TimeBeforeDying);
		Destroy(gameObject);
	}

	public void SetObjectToShadow(GameObject value) {
		objectToShadow = value;
		GetComponent<SpriteRenderer>().sprite = objectToShadow.GetComponent<SpriteRenderer>().sprite;
	}
}
