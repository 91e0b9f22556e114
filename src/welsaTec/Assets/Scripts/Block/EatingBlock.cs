using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A monster that eats an edible block entering its tile and spits it out of the other shadow,
/// which is matched by SetId.
/// </summary>
public class EatingBlock : Block
{
	public GameObject ShadowPrefab;
	public GameObject PuddleRipplePrefab;
	public Material AltMonsterMaterial;

	public const char DEBUG_SECOND_MONSTER_SETID = '2';

	public Direction FacingDirection = Direction.East;

	private List<EatingBlockShadow> myEatingBlockShadows;

	// NOTE: for now, an EatingBlock can only snatch up a block every other tick 
	// because snatching the block generates an action and we can only create one
	// action per tick.
	private MovableBlock blockToMoveNextTick = null;
	
	private Animator animationController;
	private bool animBroomNearby;

	protected override void Start()
	{
		base.Start();
		blockToMoveNextTick = null;
		IsSerializable = true;

		animationController = GetComponent<Animator>();
		SetRotationFromDirection(FacingDirection);

		if (SetId == DEBUG_SECOND_MONSTER_SETID)
		{
			MySpriteRenderer.material = AltMonsterMaterial;
		}
		
		myEatingBlockShadows = new List<EatingBlockShadow>();
		GameObject[] allGameObjectsWithEatingBlockShadowTag = GameObject.FindGameObjectsWithTag("EatingBlockShadow");
		foreach (GameObject go in allGameObjectsWithEatingBlockShadowTag)
		{
			EatingBlockShadow ebShadow = go.GetComponent<EatingBlockShadow>();
			if (ebShadow.SetId == SetId) 
			{
				myEatingBlockShadows.Add(ebShadow);
			}
		}

		// With a single shadow, that shadow is cloned onto the monster's own tile, open and facing
		// the monster's way. This gives the pair the source and destination that teleporting
		// expects.
		if (myEatingBlockShadows.Count == 0)
		{
			Debug.LogError("EatingBlock " + this + " cannot find its shadow block.");
		}
		else if (myEatingBlockShadows.Count == 1)
		{
			// if only 1 shadow per monster, dynamically spawn 2nd monster.
			EatingBlockShadow shadow = (EatingBlockShadow)Instantiate(myEatingBlockShadows[0], base.transform.position, Quaternion.identity);
			shadow.Initialize(CurrentPointTile);
			shadow.SetOpen(true);
			shadow.FacingDirection = FacingDirection;
			shadow.SetId = SetId;
			Grid.AddBlockAt(CurrentPointTile, shadow);
			myEatingBlockShadows.Add(shadow);
		}
	}

	public override void SetScale(Vector2 scale)
	{
		base.SetScale(scale);
		FlipIfNecessary(FacingDirection);
	}

	/// <summary>
	/// East is shown by mirroring with a negative x scale. Abs keeps the scale magnitude in both
	/// branches.
	/// </summary>
	private void FlipIfNecessary(Direction direction)
	{
		if (direction == Direction.East)
		{
			Vector3 scale = transform.localScale;
			scale.x = -1 * Mathf.Abs(scale.x);
			transform.localScale = scale;
		}
		else 
		{
			Vector3 scale = transform.localScale;
			scale.x = Mathf.Abs(scale.x);
			transform.localScale = scale;
		}
	}

	private void SetRotationFromDirection(Direction direction)
	{
		FacingDirection = direction;
		FlipIfNecessary(direction);

		// FacingX/FacingY drive the animator. Any other direction leaves the previous values in
		// place.
		if (direction == Direction.North)
		{
			animationController.SetFloat("FacingX", 0);
			animationController.SetFloat("FacingY", 1);
		} 
		else if (direction == Direction.South)
		{
			animationController.SetFloat("FacingX", 0);
			animationController.SetFloat("FacingY", -1);
		} 
		else if (direction == Direction.East)
		{
			animationController.SetFloat("FacingX", 1);
			animationController.SetFloat("FacingY", 0);
		} 
		else if (direction == Direction.West)
		{
			animationController.SetFloat("FacingX", -1);
			animationController.SetFloat("FacingY", 0);
		}
	}

	private IEnumerator SplashCoroutine(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		GameObject ripples = (GameObject)Instantiate(PuddleRipplePrefab);
		ripples.transform.parent = transform;
		ripples.transform.localPosition = Vector3.zero;
		ripples.transform.localScale = Vector3.one;
	}

	private IEnumerator TeleportBlockCoroutine(MovableBlock blockThatHitMe)
	{
		// spawn ripple effect
		StartCoroutine(SplashCoroutine(0.3f));

		// Mark that the next tick must move the block
		blockToMoveNextTick = blockThatHitMe;
		Grid.SuggestTick();

		if (myEatingBlockShadows.Count != 2) 
		{
			Debug.LogWarning("myEatingBlockShadows=" + myEatingBlockShadows.Count + " (expected: 2)");
		}

		// figure out which shadow block is the destination shadow
		EatingBlockShadow destShadow = myEatingBlockShadows.First(shadow => shadow.CurrentPointTile != CurrentPointTile);
		EatingBlockShadow srcShadow = myEatingBlockShadows.First(shadow => shadow.CurrentPointTile == CurrentPointTile);

		// copy destShadow coord because we're going to move this block in the middle of the coroutine
		IntVector2 destShadowCoord = destShadow.CurrentPointTile;
		Vector3 destShadowWorldPosition = destShadow.transform.position;
		Vector2 destScale = destShadow.transform.localScale;
		Direction destDirection = destShadow.FacingDirection;

		// check edge of shadow for collision
		if (Grid.IsCollidableAt(destShadowCoord + destDirection.UnitIntVector, blockThatHitMe))
		{
			AudioPlayer.PlaySound(AudioPlayer.MonsterSpitSound);
			animationController.CrossFade("Spit", 0);
			yield break;
		}

		// Both rejections happen before RegisterWait and leave blockToMoveNextTick set. The next
		// tick therefore ejects the block from the monster's own tile.
		List<Block> blocksAtShadow = Grid.GetBlockListCopyAt(destShadowCoord);
		bool areOtherBlocksAtShadow = blocksAtShadow.Exists(block => block != destShadow && block.Alive);
		if (areOtherBlocksAtShadow)
		{
			AudioPlayer.PlaySound(AudioPlayer.MonsterSpitSound);
			animationController.CrossFade("Spit", 0);
			yield break;
		}

		animationController.SetTrigger("BroomEaten");

		// Must be paired with CompletedWait at the end. Every path after this point reaches it.
		Grid.RegisterWait(this);
		AudioPlayer.PlaySound(AudioPlayer.MonsterEatSound);

		SpriteRenderer blockRenderer = blockThatHitMe.GetComponent<SpriteRenderer>();
		// The eaten block is hidden while in the mouth and shown again once it has been moved.
		blockRenderer.enabled = false;
		destShadow.SetOpen(true);

		// we must wait to lower the shadow animation until the eating block is in mouth
		while (!animationController.GetCurrentAnimatorStateInfo(0).IsName("WaitingForTeleport"))
		{
			yield return null;
		}

		srcShadow.SetOpen(false);
		animationController.SetTrigger("Teleported");
		// CurrentPointTile is overwritten first, so MoveTile takes the old tile from srcShadow.
		CurrentPointTile = destShadowCoord;
		transform.position = destShadowWorldPosition;
		SetScale(destScale);
		Grid.MoveTile(this, srcShadow.CurrentPointTile, CurrentPointTile);
		SetRotationFromDirection(destDirection);

		yield return new WaitForSeconds(0.3f);

		// Move the block to the destShadowCoord
		Grid.MoveTile(blockThatHitMe, blockThatHitMe.CurrentPointTile, destShadowCoord);
		blockThatHitMe.CurrentPointTile = destShadowCoord;
		blockThatHitMe.transform.position = Grid.TilePositionToWorldPosition(destShadowCoord);
		blockThatHitMe.IncrementEatenCount();

		AudioPlayer.PlaySound(AudioPlayer.MonsterSpitSound);
		blockRenderer.enabled = true;

		Grid.CompletedWait(this);
	}

	public override bool CollidesOnEdge(Direction dir, MovableBlock blockToHit)
	{
		// allow deathblocks and broom parts to bump against monster
		if (blockToHit.tag == "FamiliarBlockGhost" || 
			blockToHit.tag == "DirtBlock" ||
			blockToHit.tag == "LintBlock")
		{
			return true;
		}
		
		// by default, do not let any blocks hit the eating block unless facing direction 
		// of the other block is exactly opposite of mouth
		return dir != FacingDirection;
	}

	public override Action GeneralContract()
	{
		//EatingBlocks can only teleport one block at a time (it's too hard to generate a "move block" action)
		List<Block> allBlocksAtMyTile = Grid.GetBlockListCopyAt(CurrentPointTile);
		Block blockToEat = allBlocksAtMyTile.Find(block => IsBlockEdible(block));

		// move the block we've teleported last tick
		if (blockToMoveNextTick != null)
		{
			Action moveBlockAction = blockToMoveNextTick.EjectContract(FacingDirection, 0);
			if (moveBlockAction == null)
			{
				return null;
			}

			return Action.CreateNoOpAction(this, 0, new List<Action> { moveBlockAction });
		}
		// Teleport the eligible block hitting the EatingBlock
		else if (blockToEat != null)
		{
			return Action.CreateTeleportAction(this, 0);
		}

		// The animation update is sent only when the nearby state changed and no other action is
		// due, because only one action is allowed per tick.
		if (IsBroomNearby() != animBroomNearby)
		{
			return Action.CreateMonsterAnimationNearbyUpdateAction(this, 0);
		}

		return null;
	}

	private bool IsBroomNearby()
	{
		return IsBroomNearbyRecursiveHelper(CurrentPointTile, FacingDirection);
	}
	
	// loops recusively through the same direction tiles until hit a non-edible block
	// if there's an immovable block and no edible block without hitting any of them = false
	// otherwise true
	private bool IsBroomNearbyRecursiveHelper(IntVector2 tileCoord, Direction dir)
	{
		IntVector2 nextTileCoord = tileCoord + dir.UnitIntVector;
		List<Block> allBlocksAtNextTile = Grid.GetBlockListCopyAt(nextTileCoord);
		
		// check for a block that is not edible
		if (allBlocksAtNextTile.Any(block => block.Collides && !IsBlockEdible(block)))
		{
			return false;
		}

		if (allBlocksAtNextTile.Any(block => IsBlockEdible(block)))
		{
			return true;
		}
		
		return IsBroomNearbyRecursiveHelper(nextTileCoord, dir);
	}
	
	private bool IsBlockEdible(Block block)
	{
		if (!block.Alive)
		{
			return false;
		}

		// Dead blocks are never edible.
		return block.tag == "ItalyBlock" || block.tag == "FamiliarBlock";
	}

	public override void DoAction(Action action)
	{
		switch (action.Type)
		{
		case Action.ActionType.TELEPORT:
			List<Block> myCurrentBlocks = Grid.GetBlockListCopyAt(CurrentPointTile);
			Block blockToEat = myCurrentBlocks.Find(block => IsBlockEdible(block));
			if (blockToEat != null)
			{
				StartCoroutine(TeleportBlockCoroutine((MovableBlock)blockToEat));
			}
			else
			{
				Debug.LogError(string.Format("{0} tried to teleport but there is no block to eat", this));
			}
			break;
		case Action.ActionType.MONSTER_ANIM_NEARBY_UPDATE:
			animBroomNearby = IsBroomNearby();
			animationController.SetBool("BroomNearby", animBroomNearby);
			break;
		case Action.ActionType.NOOP:
			// This NOOP is the wrapper built in GeneralContract around the eject.
			blockToMoveNextTick = null;
			break;
		default: 
			base.DoAction(action);
			break;
		}
	}

	public override void Deserialize(BlockData data)
	{
		base.Deserialize(data);
		FacingDirection = data.FacingDirection;
		blockToMoveNextTick = null;
	}
	
	public override BlockData Serialize()
	{
		BlockData data = base.Serialize();
		data.FacingDirection = FacingDirection;
		return data;
	}
}
