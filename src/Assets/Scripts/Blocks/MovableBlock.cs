/*
 * Lets a grid block slide tile by tile. The contract methods (general, magnet, eject) ask
 * TryCreateMoveAction for an action. That method inspects the blocks on the target tile, chains
 * push or hit actions, and returns a move, no-move, wall-bump or move-and-fall action. DoAction
 * then applies the chosen action: a move picks the next tile and registers a wait with Grid.
 * Update then accelerates the block toward that tile, calls OnReachTile to update the grid, and
 * reports the wait complete. The facing direction drives Animator booleans, is saved and restored
 * through Serialize and Deserialize, and coroutines add a wall-bump wobble and a brief broom
 * slowdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public abstract class MovableBlock : Block {

    /// <summary>
    /// When false, any colliding pushable block on the target tile cancels the move instead of
    /// receiving a push contract.
    /// </summary>
    public bool Pushes = true;
    /// <summary>
    /// Overwritten with Collides in Start. When true and the block has already crossed a tile,
    /// non-pushable obstacles receive hit contracts instead of causing a wall bump.
    /// </summary>
    public bool Hits = true;

    /// <summary>
    /// Start multiplies this by localScale.x to get world units per second; for example, a scale of
    /// 0.5 gives 7.5.
    /// </summary>
    public const float MaxTilesPerSecond = 15;

	/// <summary>
	/// Time from rest to full speed. Each frame, Update adds deltaTime / 0.2 of the maximum speed,
	/// so at 60 fps full speed is reached after about 12 frames.
	/// </summary>
	const float AccelerateTime = 0.2f;

	/// <summary>
	/// Current travel direction, or None when idle. GeneralContract keeps asking to move this way
	/// each tick.
	/// </summary>
	Direction lastDirection = Direction.None;

	/// <summary>
	/// Speed in world units per second. It is reset to 0 when a movement starts and when the block
	/// stops against a wall, so it accelerates again.
	/// </summary>
	float currentSpeed;

	const string FacingNorthState = "FacingNorth";
	const string FacingSouthState = "FacingSouth";
	const string FacingEastState = "FacingEast";
	const string FacingWestState = "FacingWest";

	Direction _animationDirection = Direction.South;
	/// <summary>
	/// The setter calls SwitchToDirection only when the facing actually changes, and does so before
	/// storing the new value.
	/// </summary>
	Direction animationDirection {
		get {
			return _animationDirection;
		}
		set {
			if (value != _animationDirection) {
                SwitchToDirection(value);
            }
			_animationDirection = value;
		}
	}

    /// <summary>
    /// When true, GeneralContract never returns an action, so the block does not keep sliding on
    /// its own from tick to tick.
    /// </summary>
    public bool SingleSlide = false;

	/// <summary>
	/// The broom slowdown multiplyer is to give time to the player to give
	/// another input.
	/// </summary>
	float broomSlowdownMuliplyer = 1;  

	/// <summary>
	/// Spawned where the block is when its spin to death completes, if assigned.
	/// </summary>
	public GameObject SparklePrefab;


	public Direction MovingDirection
	{
		get { return lastDirection; }
	}

    /// <summary>
    /// Set when a directed move is applied and cleared by OnReachTile or FallInPit. Update only
    /// moves the transform while it is set.
    /// </summary>
    bool isMovingBetweenTiles;
    public bool IsMovingBetweenTiles
    {
        get { return isMovingBetweenTiles; }
    }

    /// <summary>
    /// True while the last applied move action had a direction.
    /// </summary>
    bool isMoving;
    public bool IsMoving
    {
        get { return isMoving; }
    }


    /// <summary>
    /// World position of the destination tile, which Update moves toward.
    /// </summary>
    Vector2 nextTileWorld;
    public Vector2 NextTileWorld
    {
        get { return nextTileWorld; }
    }
    IntVector2 nextTileCoord;
    float maxWorldUnitsPerSecond;
    /// <summary>
    /// Set on each tile reached and cleared when stopping against a wall. It decides whether
    /// obstacles are hit or simply bumped.
    /// </summary>
    bool movedAtLeastOneTile = false;

    Animator animController;
    Vector3 startingScale;
    bool isFalling;

    /// <summary>
    /// When set, Update copies this block's speed so the pusher and the pushed block travel in
    /// step.
    /// </summary>
    MovableBlock blockPushingMe = null;
    /// <summary>
    /// The isMoving value after the previous move action. DoMoveActionInternal compares against it
    /// to detect the start of a movement.
    /// </summary>
    bool wasMovingLastFrame;

    /// <summary>
    /// Counted by IncrementEatenCount; reaching two unlocks an achievement.
    /// </summary>
    int timesEatenThisMove = 0;



    /// <summary>
    /// Caches the speed limit and the starting scale. The destination starts at the current tile so
    /// it is valid before any move. UpdateAnimation(true) snaps the animator to the initial facing.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        IsSerializable = true;
        maxWorldUnitsPerSecond = MaxTilesPerSecond * transform.localScale.x;
        Hits = Collides;
        nextTileCoord = CurrentPointTile;
        nextTileWorld = Grid.TilePositionToWorldPosition(CurrentPointTile);
        startingScale = transform.localScale;

        animController = GetComponent<Animator>();
        UpdateAnimation(true);

    }

    /// <summary>
    /// Returns null when the block is dead or idle; otherwise it returns a priority-0 attempt to
    /// keep moving in lastDirection.
    /// </summary>
    public override Action GeneralContract()
    {
        if (!Alive || (SingleSlide && lastDirection != Direction.None) || lastDirection == Direction.None)
        {
            return null;
        }
        return TryCreateMoveAction(lastDirection, 0);
    }

    /// <summary>
    /// Checks if this block "collides" with the other <see cref="blockThere"/>.
    /// This value is defined by whether the block <see cref="blockThere"/> is a movable block or both can not move.
    /// The idea is that when both can move, like if they are pushing each other, we should not apply this rule.
    /// However, if this is the only block that can move, then we must collide and that would cause this move action
    /// to not be created successfully.
    /// </summary>
    private bool CollideHelper(Block blockThere, Direction moveDir)
    {
        // A movable block on the target tile is asked whether it could move the same way. If it
        // cannot, it is a solid obstacle; if it can and is already moving, it will vacate, so
        // there is no collision. In every other case the result comes from the edge test.
        if (blockThere is MovableBlock)
        {
            MovableBlock movableThere = (MovableBlock)blockThere;
            Action actionThere = movableThere.TryCreateMoveAction(moveDir, 0);
            if (actionThere.MoveDirection == Direction.None)
            {
                return true;
            }
            if (movableThere.IsMoving)
            {
                return false;
            }
        }
        return blockThere.CollidesOnEdge(moveDir.OppositeDirection, this);
    }

    /// <summary>
    /// Checks run in this order: grid bounds, edges on the current tile, magnet pull, non-pushable
    /// obstacles, pushable blocks, and falling. Every path returns a non-null action; MoveDirection
    /// None means the block stays put.
    /// </summary>
    protected Action TryCreateMoveAction(Direction direction, int priority)
    {
        if (!IsNextTileValid(direction))
        {
            return Action.CreateMoveAction(this, priority, Direction.None);
        }

        if (!CanLeaveCurrentTile(direction))
        {
            return Action.CreateMoveAction(this, priority, Direction.None);
        }

        // Moving straight away from the side it is magnetized toward gives a wall bump with no
        // secondary actor, so DoAction plays no sound for it.
        if (direction == MagnetizedDirection.OppositeDirection)
        {
            return Action.CreateMoveAgainstWallAction(this, null, priority, direction);
        }

        IntVector2 nextTile = CurrentPointTile + direction.UnitIntVector;
        List<Block> blocksThere = Grid.GetBlockListCopyAt(nextTile);

        List<Action> allActions = new List<Action>();

        // Only live, non-pushable blocks whose facing edge collides are treated as obstacles here.
        List<Block> nonPushableBlocksThere = blocksThere.Where(block => block.Alive && block.CollidesOnEdge(direction.OppositeDirection, this) && !block.Pushable).ToList();
        bool didMovableContractsFail = false;
        foreach (Block blockThere in nonPushableBlocksThere)
        {
            if (CollideHelper(blockThere, direction))
            {
                // A block that has already slid at least one tile strikes the obstacle: hit
                // contracts are collected and the move stops. A block still on its starting tile
                // bumps the wall instead.
                if (Hits && movedAtLeastOneTile)
                {
                    Action hitAction = blockThere.HitContract(direction, priority);
                    if (hitAction != null)
                    {
                        allActions.Add(hitAction);
                    }
                    didMovableContractsFail = true;
                }
                else
                {
                    // The first obstacle that collides ends the whole check with a wall bump that
                    // names it, so the bump sound plays.
                    return Action.CreateMoveAgainstWallAction(this, blockThere, priority, direction);
                }
            }
        }
        if (didMovableContractsFail)
        {
            // A stop (None) that carries the collected hit actions, so they run together with it.
            return Action.CreateMoveAction(this, priority, Direction.None, allActions);
        }

        List<Block> pushableBlocksThere = blocksThere.Where(block => block.Alive && block.Pushable).ToList();
        List<Action> cleanPushActions = new List<Action>();
        foreach (Block blockThere in pushableBlocksThere)
        {
            // A colliding pushable block must itself move the same way, or the whole move is
            // cancelled. For example, if the pushed block would bump a wall or fall, the pusher
            // stays put.
            if (blockThere.Collides && blockThere.CollidesOnEdge(direction.OppositeDirection, this))
            {
                if (Pushes)
                {
                    Action pushAction = blockThere.PushContract(direction, priority, this);
                    if (pushAction != null)
                    {
                        if (pushAction.Type != Action.ActionType.MOVE || pushAction.MoveDirection != direction)
                        {
                            return Action.CreateMoveAction(this, priority, Direction.None);
                        }
                        cleanPushActions.Add(pushAction);
                    }
                }
                else
                {
                    return Action.CreateMoveAction(this, priority, Direction.None);
                }
            }
            else if (Pushes)
            {
                Action pushAction = blockThere.PushContract(direction, priority, this);
                if (pushAction != null)
                {
                    cleanPushActions.Add(pushAction);
                }
            }
        }

        // Falling is checked only after the obstacle and push checks pass. The move-and-fall
        // action it returns does not carry the collected push actions.
        bool iShouldFall = blocksThere.Exists(b => b.Alive && ShouldFallIn(b));
        if (iShouldFall) {
            return Action.CreateMoveAndFallAction(this, priority, direction);
        }


        return Action.CreateMoveAction(this, priority, direction, cleanPushActions);
    }

    /// <summary>
    /// Determines if we should fall in the specified block 
    /// </summary>
    public virtual bool ShouldFallIn(Block block)
    {
        // The decision depends only on the block's tag.
        return block.tag == "DeathBlock" || block.tag == "FamiliarDeathBlock";
    }

    public override Action FallContract(bool destroysFamiliars, int priority)
    {
        // Always a FALL action, whatever destroysFamiliars is.
        return new Action(this, Action.ActionType.FALL, priority);
    }

    /// <summary>
    /// Returns null when the block is not magnetizable. For a resting block, a failed attempt (wall
    /// bump or None) also gives null, so the magnet causes no bump. A moving block gets the failed
    /// action back, so it stops.
    /// </summary>
    public override Action MagnetContract(Direction direction, int priority)
    {
        if (!GetsMagnetized)
        {
            return null;
        }
        Action moveAction = TryCreateMoveAction(direction, priority);

        if (!isMoving && moveAction != null)
        {
            bool failedBcBumpWall = moveAction.Type == Action.ActionType.WALL_BUMP;
            bool failedBcNoMove = moveAction.Type == Action.ActionType.MOVE && moveAction.MoveDirection == Direction.None;

            if (failedBcBumpWall || failedBcNoMove)
            {
                return null;
            }
        }
        return moveAction;
    }

    public override Action EjectContract(Direction direction, int priority)
    {
        // Wraps any null move attempt as a no-op, so ejection always produces an action.
        Action moveAction = TryCreateMoveAction(direction, priority);
        if (moveAction == null)
        {
            return Action.CreateNoOpAction(this, priority);
        }
        else
        {
            return moveAction;
        }
    }

    /// <summary>
    /// Only checks that the neighbouring tile lies inside the grid.
    /// </summary>
    protected bool IsNextTileValid(Direction direction)
    {
        IntVector2 nextTile = CurrentPointTile + direction.UnitIntVector;
        return Grid.IsValidPosition(nextTile);
    }

    /// <summary>
    /// Another live, colliding block on this same tile whose edge in the move direction collides
    /// keeps the block from leaving that way.
    /// </summary>
    protected bool CanLeaveCurrentTile(Direction direction)
    {
        List<Block> blocksWeAreOn = Grid.GetBlockListCopyAt(CurrentPointTile);
        foreach (Block block in blocksWeAreOn)
        {
            if (block != this && block.Alive && block.Collides && block.CollidesOnEdge(direction, this))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A None move stops the block; if it was moving, it also bonks, loses its speed, and nudges
    /// the grid to tick. A directed move sets the destination and registers a wait with Grid, which
    /// Update releases through CompletedWait on arrival.
    /// </summary>
    protected void DoMoveActionInternal(Action action)
    {
        Direction moveDir = action.MoveDirection;   // don't want to use MoveDirection in case it is bumping up against a wall.

        if (moveDir == Direction.None)
        {
            if (isMoving)
            {
                StartCoroutine(BumpWallCoroutine(lastDirection, true, true));
                currentSpeed = 0;
                movedAtLeastOneTile = false;  // if we stopped moving bc we hit a wall, then we reset this variable.
                Grid.SuggestTick();
            }
            lastDirection = Direction.None;
            isMoving = false;
	    } else {
            isMoving = true;
			lastDirection = moveDir;
			animationDirection = moveDir;
            isMovingBetweenTiles = true; // true for now... we will adjust it if we should be regularly moving.

            nextTileCoord = CurrentPointTile + lastDirection.UnitIntVector;
            nextTileWorld = Grid.TilePositionToWorldPosition(nextTileCoord);

            // Paired with Grid.CompletedWait in Update once the tile is reached, unless the block
            // is falling.
            Grid.RegisterWait(this);
        }

        // Sound and a zero starting speed apply only when going from still to moving. Back-to-back
        // moves keep their speed, so acceleration carries across tiles.
        if (isMoving && !wasMovingLastFrame)
        {
            PlayMovementSound();
            currentSpeed = 0;
        }

        // Recording the pusher lets Update copy its speed; any other move clears it.
        if (action.IsPushed)
        {
            blockPushingMe = action.PushingBlock;
        }
        else
        {
            blockPushingMe = null;
        }
        wasMovingLastFrame = isMoving;

    }

    #region conditional macros

    protected virtual void SwitchToDirection(Direction dir) { }
    protected virtual void PlayMovementSound() 
    {
        AudioPlayer.PlaySound(AudioPlayer.BroomMoves);
    }
    protected virtual void PlayHitWallSound() 
    {
        AudioPlayer.PlaySoundPitchVariant(AudioPlayer.BroomHitsWall);
    }
    #endregion

    /// <summary>
    /// Dispatches on the action type; any type not handled here goes to Block.DoAction.
    /// </summary>
    public override void DoAction(Action action)
	{
		switch (action.Type)
		{
		case Action.ActionType.MOVE:
            DoMoveActionInternal(action);
            break;
        case Action.ActionType.WALL_BUMP:
            // The hit sound plays only when the bump names the obstacle. The bump is then applied
            // as a None move, which clears the movement state.
            bool playSound = action.SecondaryActor != null;
            StartCoroutine(BumpWallCoroutine(action.MoveDirection, playSound, false));
            Action moveAction = Action.CreateMoveNoneAction(action.Actor, action.Priority);
            DoMoveActionInternal(moveAction);
            break;
        case Action.ActionType.FALL:
            // isFalling is set after the fall starts, and Update checks it to skip CompletedWait.
            FallInPit();
            isFalling = true;
            break;
        case Action.ActionType.MOVE_AND_FALL:
            // The block slides into the pit tile first, and the coroutine waits for arrival before
            // FallInPit. Because isFalling is set, Update does not release the grid wait on
            // arrival.
            DoMoveActionInternal(action);
            StartCoroutine(WaitForFallCoroutine());
            isFalling = true;
            break;
		default:
			base.DoAction (action);
			break;
		}
	}

    /// <summary>
    /// Polls once per frame until the current tile-to-tile slide finishes.
    /// </summary>
    IEnumerator WaitForFallCoroutine()
    {
        while (IsMovingBetweenTiles)
        {
            yield return null;
        }
        FallInPit();
    }

    /// <summary>
    /// This is used for dragging in the Editor
    /// </summary>
    public void StopMoving()
    {
        lastDirection = Direction.None;
        isMoving = false;
    }

	public void BroomSlow()
	{
		StartCoroutine (BroomSlowCoroutine ());	
	}

	/// <summary>
	/// Timeline: a 0.1 s ramp from 1 down to 0.05, a 0.1 s hold, then a 0.2 s ramp back to 1.
	/// Halfway down, for example, the multiplier is about 0.525.
	/// </summary>
	private IEnumerator BroomSlowCoroutine() 
	{
		float time = 0;
		float decelTime = 0.1f;
		float slowestTime = 0.1f;
		float accelTime = AccelerateTime;

		float slowestSpeed = 0.05f;

		while (time < decelTime) {
			broomSlowdownMuliplyer = Mathf.Lerp (1, slowestSpeed, time/decelTime);
			yield return null;
			time += Time.deltaTime;
		}

		broomSlowdownMuliplyer = slowestSpeed;


		yield return new WaitForSeconds (slowestTime);

		time = 0;
		while (time < accelTime) {
			broomSlowdownMuliplyer = Mathf.Lerp (slowestSpeed, 1, time/accelTime);
			yield return null;
			time += Time.deltaTime;
		}
		broomSlowdownMuliplyer = 1;
	}

    protected override void Update()
    {
        base.Update(); // this handles the spin to death animation.

        // Speed comes from one of three sources: copied from the pusher, accelerated when not
        // magnetized, or held at maximum when magnetized.
        if (isMovingBetweenTiles)
        {
            if (blockPushingMe != null)
            {
                currentSpeed = blockPushingMe.currentSpeed;
            }
            else if (MagnetizedDirection == Direction.None)
            {
                // Example: at scale 1 the maximum is 15, so at 60 fps each frame adds (1/60) / 0.2
                // × 15 = 1.25 units per second.
                float speedDiffThisFrame = Time.deltaTime / AccelerateTime * maxWorldUnitsPerSecond;
                currentSpeed += speedDiffThisFrame;
                currentSpeed = Mathf.Clamp(currentSpeed, 0, maxWorldUnitsPerSecond);
            }
            else
            {
                currentSpeed = maxWorldUnitsPerSecond;
            }
            float unitsToMoveThisFrame = currentSpeed * Time.deltaTime * broomSlowdownMuliplyer;
            // Each axis is clamped separately, so the block never overshoots the target.
            transform.position = MoveTowards2d(transform.position, nextTileWorld, unitsToMoveThisFrame);
            // On arrival, OnReachTile snaps the block exactly onto the tile.
            if (AtDestination(transform.position, nextTileWorld))
            {
                OnReachTile();
                if (!isFalling)
                {
                    Grid.CompletedWait(this);
                }
            }
        }

        UpdateAnimation(false);
    }


    /// <summary>
    /// Sets exactly one facing bool for the four known directions and logs a warning otherwise.
    /// With forceImmediate, it plays the state and evaluates the animator with Update(0), so the
    /// pose appears this frame without a transition.
    /// </summary>
    void UpdateAnimation(bool forceImmediate)
    {
        if (animController != null)
        {
			if (animationDirection == Direction.North) {
				animController.SetBool(FacingNorthState, true);
				animController.SetBool(FacingSouthState, false);
				animController.SetBool(FacingEastState, false);
				animController.SetBool(FacingWestState, false);
			} else if (animationDirection == Direction.South) {
				animController.SetBool(FacingNorthState, false);
				animController.SetBool(FacingSouthState, true);
				animController.SetBool(FacingEastState, false);
				animController.SetBool(FacingWestState, false);
			} else if (animationDirection == Direction.East) {
				animController.SetBool(FacingNorthState, false);
				animController.SetBool(FacingSouthState, false);
				animController.SetBool(FacingEastState, true);
				animController.SetBool(FacingWestState, false);
			} else if (animationDirection == Direction.West) {
				animController.SetBool(FacingNorthState, false);
				animController.SetBool(FacingSouthState, false);
				animController.SetBool(FacingEastState, false);
				animController.SetBool(FacingWestState, true);
			} else {
				Debug.LogWarning ("lastAnimationDirection unknown! " + animationDirection);
			}

            if (forceImmediate)
            {
				if (animationDirection == Direction.North) {
					animController.Play (FacingNorthState);
				} else if (animationDirection == Direction.South) {
					animController.Play (FacingSouthState);
				} else if (animationDirection == Direction.East) {
					animController.Play (FacingEastState);
				} else if (animationDirection == Direction.West) {
					animController.Play (FacingWestState);
				}
                animController.Update(0);
            }
        }
    }

    /// <summary>
    /// Grid.MoveTile runs before CurrentPointTile is overwritten so it still receives the old
    /// coordinate. The final snap removes floating-point drift.
    /// </summary>
    void OnReachTile()
    {
        isMovingBetweenTiles = false;
        movedAtLeastOneTile = true;
        Grid.MoveTile(this, CurrentPointTile, nextTileCoord);
        CurrentPointTile = nextTileCoord;
        transform.position = Grid.TilePositionToWorldPosition(CurrentPointTile);
    }

    public override bool CanDrag()
    {
        return true;
    }

    /// <summary>
    /// Sets the direction GeneralContract will continue in, without applying a move.
    /// </summary>
    public override void SetDragState(Direction direction)
    {
        lastDirection = direction;
    }

    Vector2 MoveTowards2d(Vector2 current, Vector2 target, float maxDelta)
    {
        float finalX = Mathf.MoveTowards(current.x, target.x, maxDelta);
        float finalY = Mathf.MoveTowards(current.y, target.y, maxDelta);
        return new Vector2(finalX, finalY);
    }

    /// <summary>
    /// Uses Mathf.Approximately on each axis, so tiny float differences still count as arrived.
    /// </summary>
    bool AtDestination(Vector2 current, Vector2 target)
    {
        return Mathf.Approximately(current.x, target.x) && Mathf.Approximately(current.y, target.y);
    }

    /// <summary>
    /// Stops the slide and clears the direction before Block's fall handling runs.
    /// </summary>
    public override void FallInPit()
    {
        isMovingBetweenTiles = false;
        lastDirection = Direction.None;
        base.FallInPit();
    }

    protected override void CompletedSpinToDeath()
    {
        base.CompletedSpinToDeath();
        if (SparklePrefab != null)
        {
            // The sparkle uses the scale recorded at Start rather than the block's current scale.
            GameObject sparkleAnim = (GameObject)Instantiate(SparklePrefab);
            sparkleAnim.transform.position = transform.position;
			sparkleAnim.transform.localScale = startingScale;
			AudioPlayer.PlaySound (AudioPlayer.FallDing);
        }
    }

    /// <summary>
    /// A facing of None is stored as South, so loaded data always has a real facing.
    /// </summary>
    public override BlockData Serialize()
    {
        BlockData blockData = base.Serialize();
        if (animationDirection != Direction.None)
        {
            blockData.FacingDirection = animationDirection;
        }
        else
        {
            blockData.FacingDirection = Direction.South;
        }
        return blockData;
    }

    /// <summary>
    /// Assigning through the property fires SwitchToDirection if the facing changes.
    /// UpdateAnimation(true) then snaps the animator to the loaded facing.
    /// </summary>
    public override void Deserialize(BlockData data)
    {
        base.Deserialize(data);
        if (data.FacingDirection == Direction.None)
        {
            animationDirection = Direction.South;
        }
        else
        {
            animationDirection = data.FacingDirection;
        }
        UpdateAnimation(true);
    }

    /// <summary>
    /// While moving, sorting uses the tile ahead in the facing direction, as if the block were
    /// already there.
    /// </summary>
    protected override void UpdateLayerOrder()
    {
        IntVector2 point = CurrentPointTile;
        if (IsMoving)
        {
            point += animationDirection.UnitIntVector;
        }
        UpdateLayerOrderAtPoint(point);
    }

    /// <summary>
    /// The second increment since the last ResetEatenCount unlocks the Regurgitate achievement, and
    /// so does every later one.
    /// </summary>
    public void IncrementEatenCount()
    {
        timesEatenThisMove++;
        if (timesEatenThisMove >= 2)
        {
            AchievementManager.Singleton.UnlockAchievement(DBSAchievement.Regurgitate);
        }
    }

    public void ResetEatenCount()
    {
        timesEatenThisMove = 0;
    }

    /// <summary>
    /// Moves out along dir and back again. The offset is 0.15 × scale.y and each leg takes 0.05 s;
    /// a small bonk uses 0.09 × scale and 0.0575 s per leg. It always ends at zero offset.
    /// </summary>
    IEnumerator BumpWallCoroutine(Direction dir, bool playSound, bool smallBonk)
    {
        if (playSound)
        {
            PlayHitWallSound();
        }

        float animationMagnitude = 0.15f * transform.localScale.y;
        float animateTime = 0.05f;
        if (smallBonk)
        {
            animationMagnitude *= 0.6f;
            animateTime *= 1.15f;
        }
        
        float time = 0;
        while (time < animateTime)
        {
            float distance = Mathf.Lerp(0, animationMagnitude, time / animateTime);
            BumpPositionHelper(dir.UnitVector * distance);
            yield return null;
            time += Time.deltaTime;
        }
        time = 0;
        while (time < animateTime)
        {
            float distance = Mathf.Lerp(animationMagnitude, 0, time / animateTime);
            BumpPositionHelper(dir.UnitVector * distance);
            yield return null;
            time += Time.deltaTime;
        }
        BumpPositionHelper(Vector3.zero);
    }

    /// <summary>
    /// The offset is applied to the tile's own position rather than the current one, so repeated
    /// bumps never drift.
    /// </summary>
    void BumpPositionHelper(Vector3 offset)
    {
        Vector3 correctPosition = Grid.TilePositionToWorldPosition(CurrentPointTile);
        transform.position = correctPosition + offset;
    }
}
