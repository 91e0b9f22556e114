/*
 * Drives a ghost familiar block that moves without pushing, fades while moving, bobs when resting
 * on a death block and shows directional eyes as a child sprite. Tapping sets a flag that the next
 * GeneralContract call turns into one swap-familiar action, and DoAction carries it out through
 * the grid. HoverCoroutine writes offsetPosition every frame and Update adds it to the tile's
 * world position, so the two share that field.
 */
using UnityEngine;
using System.Collections;

public class FamiliarBlockGhost : MovableBlock
{
	public GameObject SouthEyesPrefab;
	public GameObject EastEyesPrefab;
	public GameObject WestEyesPrefab;

	/// <summary>
	/// Set by CanTap and cleared when GeneralContract issues the swap, so each tap yields a single
	/// swap action.
	/// </summary>
	private bool shouldSwapNextTick = false;
	private Vector3 offsetPosition = new Vector3(0, 0f, 0);
	private Vector3 defaultPosition;

	private GameObject currentEyeAnimation;

	private SpriteRenderer currentEyeSpriteRenderer;
	
	public float TimeScale
	{
		get; set;
	}

	protected override void Start()
	{
		base.Start();
		Pushes = false;
		Hits = true;
		TimeScale = 1;
		
		StartCoroutine(HoverCoroutine());
	}
	
	protected override void Update()
	{
		base.Update();
		
		// Alpha is 0.3 while moving and 1 at rest, and the eye renderer gets the same colour so
		// body and eyes fade together.
		Color color = MySpriteRenderer.color;
		
		if (IsMoving)
		{
			color.a = .3f;	
		}
		else 
		{
			color.a = 1f;	
		}
		
		MySpriteRenderer.color = color;

		if (currentEyeSpriteRenderer != null) 
		{
			currentEyeSpriteRenderer.color = color;
		}

		// The hover offset overrides the position only while the block stands still.
		if (offsetPosition.y != 0 && !IsMoving)
		{
			defaultPosition = Grid.TilePositionToWorldPosition(CurrentPointTile);
			transform.position = defaultPosition + offsetPosition; 
		}
	}
	
	public override Action GeneralContract()
	{
		if (shouldSwapNextTick)
		{	
			shouldSwapNextTick = false;
			return Action.CreateSwapFamiliarAction(this, 0);
		}
		
		return base.GeneralContract();
	}
	
	/// Default behavior is to slip in all blocks that fall into a pit.
	/// FamiliarBlockGhost should not slip in the fall and destroy fellow Familiar Blocks.
	public override Action FallContract(bool destroysFamiliars, int priority)
	{
		if (destroysFamiliars)
		{
			return base.FallContract(destroysFamiliars, priority);
		}
			
		return null;
	}

	public override bool ShouldFallIn(Block block)
	{
		return block.tag == "FamiliarDeathBlock";
	}
	
	public override void DoAction(Action action)
	{
		switch (action.Type)
		{
		case Action.ActionType.SWAP_FAMILIAR:
			Grid.SwapFamiliarBlocks();
			break;
		default:
			base.DoAction(action);
			break;
		}
	}
	
	protected override void SwitchToDirection(Direction dir)
	{
		base.SwitchToDirection(dir);
		StartCoroutine(HandleEyesCoroutine(dir));
	}

	private IEnumerator HandleEyesCoroutine(Direction dir)
	{
		// The old eyes vanish at once and the new ones appear 0.15 seconds later.
		Destroy(currentEyeAnimation);
		yield return new WaitForSeconds(0.15f);
		StartEyeAnimation(dir);

	}

	public override bool CanTap()
	{
		shouldSwapNextTick = true;
		
		return true;
	}

	public override bool CollidesOnEdge(Direction dir, MovableBlock blockToHit)
	{
		// dirt blocks do not collide with the ghost
		if (blockToHit.tag == "DirtBlock")
		{
			return false;
		}
		
		return base.CollidesOnEdge(dir, blockToHit);
	}

	protected override void PlayFallInPitSound()
	{
		AudioPlayer.PlaySound(AudioPlayer.FallInFamiliarPitSound);
	}

	private IEnumerator HoverCoroutine()
	{
		float time = 0;
		// Example: with localScale.y of 1, yScale is 0.1, so the offset swings between 0 and 0.2
		// units over a sine period of 2 seconds of scaled time.
		float yScale = 0.1f * transform.localScale.y;
		float yOffset = 1f;

		while (Alive)
		{
			if (Grid.IsTaggedBlockAt(CurrentPointTile.x, CurrentPointTile.y, "DeathBlock"))
			{
				float deltaY = Mathf.Sin((2 * Mathf.PI) * (time / 2));
				offsetPosition.y = (deltaY + yOffset) * yScale;
			}
			else 
			{
				offsetPosition.y = 0;
			}

			// TimeScale speeds up or slows the bob, and at 0 it freezes.
			time += Time.deltaTime * TimeScale;
			yield return null;
		}
	}

	public override void Deserialize(BlockData data)
	{
		base.Deserialize(data); 

		// A saved direction of None falls back to South so the block still gets eyes.
		Direction dir = Direction.South;
		if (data.FacingDirection != Direction.None)
		{
			dir = data.FacingDirection;
		}
		
		StartEyeAnimation(dir);
	}
	
	private void StartEyeAnimation(Direction dir)
	{
		DestroyChild(currentEyeAnimation);
		currentEyeAnimation = null;

		if (dir == Direction.South)
		{
			currentEyeAnimation = InstantiateChild(SouthEyesPrefab);
		}
		else if (dir == Direction.East)
		{
			currentEyeAnimation = InstantiateChild(EastEyesPrefab);
		}
		else if (dir == Direction.West)
		{
			currentEyeAnimation = InstantiateChild(WestEyesPrefab);
		}
		else if (dir == Direction.North)
		{
			// no eye animation when facing north
		}
		else 
		{
			Debug.LogWarning(string.Format("trying to start an eye animation for diretion {0} not supported.", dir));
		}
		if (currentEyeAnimation != null)
		{
			currentEyeSpriteRenderer = currentEyeAnimation.GetComponent<SpriteRenderer>();
		}
	}
}
