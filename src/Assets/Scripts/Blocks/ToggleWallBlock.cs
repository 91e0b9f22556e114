/*
 * Runs a set of toggle walls that share a SetId, so that tapping a lowered wall raises it and
 * lowers every other wall in the set. Start gathers the other live walls with the same SetId and
 * records this wall's place among them, which staggers the lowered animation. On each contract
 * call, GeneralContract turns a pending tap, or a change in whether another live block shares the
 * tile, into an action. DoAction then applies that action. Lowered walls realign their looping
 * animation with another lowered wall in the set.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ToggleWallBlock : Block {
	/// <summary>
	/// Upper bound for the starting offset into the lowered animation.
	/// </summary>
	private const float MaxNormalizedTime = 0.8f;

	public GameObject ToggleOnPrefab;
	public GameObject ToggleOffPrefab;
	public string UpAnimationState;
	public string DownAnimationState;

	private string toggleOnLevelChar;
	private string toggleOffLevelChar;

	private List<ToggleWallBlock> toggleWallGroup;
	private int toggleGroupPersonalIndex;
	private bool shouldToggleNextTick = false;
	private bool isObjectOnTop = false;

	/// <summary>
	/// Gives an offset from 0 up to MaxNormalizedTime. With four walls the list holds the three
	/// others, so indices 0 to 3 give 0, 0.27, 0.53 and 0.8. Max(1, ...) keeps a lone wall from
	/// dividing by zero.
	/// </summary>
	private float StartingNormalizedTime {
		get { return MaxNormalizedTime * toggleGroupPersonalIndex / Mathf.Max(1, toggleWallGroup.Count); }
	}

	public bool IsToggled {
		get { return Collides; }
	}
	
	private Animator animator;
	
	protected override void Start() {
		base.Start();
		
		IsSerializable = true;
		
		animator = GetComponent<Animator>();
		animator.SetBool("Collides", Collides);

		toggleOnLevelChar = ToggleOnPrefab.GetComponent<Block>().LevelChar;
		toggleOffLevelChar = ToggleOffPrefab.GetComponent<Block>().LevelChar;

		toggleWallGroup = new List<ToggleWallBlock>();
		// The index is the count of matching walls listed before this one, so walls get distinct
		// indices when they see the same search order.
		List<ToggleWallBlock> toggleWalls = Utilities.SafeFindObjectsWithTag<ToggleWallBlock>("ToggleWallBlock");
		foreach (ToggleWallBlock block in toggleWalls) {
			if (block.Alive && block.SetId == SetId) {
				if (block != this) {
					toggleWallGroup.Add(block);
				} else {
					toggleGroupPersonalIndex = toggleWallGroup.Count;
				}
			}
		}

		// Raised walls jump straight to the up state, while lowered ones start at their staggered
		// offset.
		if (Collides) {
			animator.CrossFade(UpAnimationState, 0f);
		} else {
			animator.Play(DownAnimationState, 0, StartingNormalizedTime);
		}
	}

	public override Action GeneralContract() {
		// A tap flagged by CanTap is used up on the next call and becomes a toggle action.
		if (shouldToggleNextTick) {
			shouldToggleNextTick = false;
			return Action.CreateToggleWallAction(this);
		}

		List<Block> blocksAtPoint = Grid.GetBlockListCopyAt(CurrentPointTile);
		int aliveBlocksAtPoint = blocksAtPoint.Count((block) => block.Alive);
		// More than one live block means something besides this wall is on the tile. An action
		// fires only when that state changes, so each change is reported once.
		if (!isObjectOnTop && aliveBlocksAtPoint > 1) {
			return (Action.CreateToggleObjectAboveAction(this));
		} else if (isObjectOnTop && aliveBlocksAtPoint == 1) {
			return (Action.CreateToggleNoObjectAboveAction(this));
		}

		return base.GeneralContract();
	}

	public override void DoAction(Action action)
	{
		switch (action.Type) {
			case Action.ActionType.TOGGLE_WALL:
				var blocksAtPoint = Grid.GetBlockListCopyAt(CurrentPointTile);
				// Raising is skipped while any other live block shares the tile.
				if (!blocksAtPoint.Exists((block) => block.Alive && !block.Equals(this))) {
					Toggle();
				}
				break;
			case Action.ActionType.TOGGLE_OBJECT_ABOVE:
				isObjectOnTop = true;
				animator.SetBool("ObjectAbove", true);
				break;
			case Action.ActionType.TOGGLE_NO_OBJECT_ABOVE:
				isObjectOnTop = false;
				animator.SetBool("ObjectAbove", false);
				// Once the tile is clear, the lowered animation is realigned with the set.
				UpdateAnimationPosition();
				break;
			default:
				base.DoAction(action);
				break;
		}
		Grid.SuggestTick();
	}

	/// <summary>
	/// Only a lowered wall accepts a tap, and the toggle waits for the next GeneralContract call.
	/// </summary>
	public  override bool CanTap() {
		if (IsToggled) {
			return false;
		}
		shouldToggleNextTick = true;
		return true;
	}

	// Switch the on/off status of this block
	private void Switch(bool on) {
		if (Collides == on) {
			return;	// short-circuit
		}
		Collides = on;
		animator.SetBool("Collides", on);
		LevelChar = on ? toggleOnLevelChar : toggleOffLevelChar;
		StopsMagnets = on;
		
		// A wall with no partners has nothing to align against.
		if (!on && toggleWallGroup.Count > 0) {
			UpdateAnimationPosition();
		}
	}

	public void SwitchToSolidLayer() {
		MySpriteRenderer.sortingLayerName = "Solid Objects";
	}
	
	public void SwitchToFloorLayer() {
		MySpriteRenderer.sortingLayerName = "Floor Objects";
	}

	private void UpdateAnimationPosition() {
		StartCoroutine(AnimationUpdateCoroutine());
	}

	private IEnumerator AnimationUpdateCoroutine() {
		// Any lowered partner serves as the phase reference. With none, nothing is changed.
		ToggleWallBlock downWall = toggleWallGroup.FirstOrDefault((toggle) => !toggle.Collides);
		if (downWall != null) {
			// Waits until this wall's animator has really reached the down state.
			while (!animator.GetCurrentAnimatorStateInfo(0).IsName(DownAnimationState)) { yield return null; }
			
			float downWallTime = downWall.animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
			// Keeps only the fraction of the looping time, so 2.3 becomes 0.3.
			downWallTime = downWallTime - (int) downWallTime;
			// Keeps this wall's offset from the reference: 0.3 + (0.8 - 0.27) gives 0.83, while
			// 0.9 + 0.53 gives 1.43, which wraps to 0.43.
			float goalTime = downWallTime + (this.StartingNormalizedTime - downWall.StartingNormalizedTime);
			if (goalTime > 1) {
				goalTime--;
			} else if (goalTime < 0) { 
				goalTime++;
			}
			animator.Play(DownAnimationState, 0, goalTime);
		}
	}

	/// <summary>
	/// Raises this wall and lowers every other wall in its set.
	/// </summary>
	public void Toggle() {
		AudioPlayer.PlaySoundPitchVariant(AudioPlayer.ToggleWall);
		Switch(true);
		foreach (ToggleWallBlock block in toggleWallGroup) {
			block.Switch(false);
		}
	}
}
