/*
 * Makes a grid obstacle aware of the unbroken run of same-tagged obstacles it belongs to along its
 * vertical or horizontal axis. On Start each block walks outward both ways from its tile to
 * collect that run. It then picks a single, end or middle sprite from its neighbours and the run
 * length. When the obstacle data allows it and a wall or the grid edge lies on the checked side,
 * it mirrors the whole run. A hit yields an obstacle-bump action, and carrying it out bumps every
 * block in the run together.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class ObstacleBlock : Block
{
	public bool IsVertical;
	public GameObject ObstacleDataPrefab;

	/// <summary>
	/// Other blocks in the same unbroken run, not including this one; filled once in Start and then
	/// used for sprite choice, mirroring and shared bumps.
	/// </summary>
	private List<ObstacleBlock> brotherObstacles = new List<ObstacleBlock>();
	private ObstacleData obstacleData;
	/// <summary>
	/// Set once Mirror has flipped this block, so later calls leave it unchanged.
	/// </summary>
	private bool _mirrored;

	protected override void Start()
	{
		base.Start();
        //search up and down for similar blocks
        IntVector2 diff;
	    if (IsVertical)
	        diff = new IntVector2(0, 1);
	    else
	        diff = new IntVector2(1, 0);

	    IntVector2 position = CurrentPointTile;
	    ObstacleBlock found = null;
        // Stops at the first tile with no block of this object's own tag, so a gap ends the run;
        // e.g. obstacles at y 3, 4 and 5 seen from y 4 collect y 5 here and y 3 in the second
        // walk.
        do
        {
            position += diff;
            found = SimilarObstacleAt(position);
            if (found != null)
                brotherObstacles.Add(found);
        }
        while (found != null);

        position = CurrentPointTile;
        found = null;
        do
        {
            position -= diff;
            found = SimilarObstacleAt(position);
            if (found != null)
                brotherObstacles.Add(found);
        }
        while (found != null);

	    //Handle displaying the right sprite
	    obstacleData = ObstacleDataPrefab.GetComponent<ObstacleData>();
		// Sprite choice and mirroring both read brotherObstacles and obstacleData, so they must
		// follow the two walks and the component lookup.
		HandleSprite();
		HandleMirroring();
	}

	private void HandleSprite()
	{
	    // Run length including this block, e.g. three stacked obstacles each get 3.
	    int brotherCount = brotherObstacles.Count + 1;
	    if (IsVertical)
	    {
	        IntVector2 temp = CurrentPointTile;
	        int x = temp.x;
	        int y = temp.y;
	        // Neighbours are tested by the fixed vertical or horizontal tag, not by this object's
	        // own tag.
	        bool above = IsObstacleAt(x, y + 1, true);
	        bool below = IsObstacleAt(x, y - 1, true);

	        if (!above && !below) //Single
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetSingle(IsVertical);
	        }
	        else if (!below && above) //Bottom
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetS(brotherCount);
	        }
	        else if (below && !above) //Top
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetN(brotherCount);
	        }
	        else //Center
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetMidV(brotherCount);
	        }
	    }
	    else
	    {
	        IntVector2 temp = CurrentPointTile;
	        int x = temp.x;
	        int y = temp.y;
	        bool right = IsObstacleAt(x + 1, y, false);
	        bool left = IsObstacleAt(x - 1, y, false);

	        if (!right && !left) //Single
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetSingle(IsVertical);
	        }
	        else if (right && !left) //Left
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetW(brotherCount);
	        }
	        else if (left && !right) //Right
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetE(brotherCount);
	        }
	        else //Center
	        {
	            GetComponent<SpriteRenderer>().sprite = obstacleData.GetMidH(brotherCount);
	        }
	    }
	}

	/// <summary>
	/// An off-grid position counts as no obstacle.
	/// </summary>
	private bool IsObstacleAt(int x, int y, bool vertical)
	{
		IntVector2 position = new IntVector2(x, y);
		if (!Grid.IsValidPosition(position))
		    return false;

		var list = Grid.GetBlockListCopyAt(position);
		string tagToLookFor;
		if (vertical)
		    tagToLookFor = "ObstacleBlockVertical";
		else
		    tagToLookFor = "ObstacleBlockHorizontal";
		return list.Exists(block => block.tag == tagToLookFor);
	}

	private void HandleMirroring()
	{
	    if (!obstacleData.ShouldFlip(IsVertical, brotherObstacles.Count + 1))
	        return;
	    bool flip = false;
	    if (IsVertical)
	    {
	        // Vertical runs flip when the tile to the right is a wall; horizontal runs flip when
	        // the tile below is.
	        if (IsWallAt(CurrentPointTile.x + 1, CurrentPointTile.y))
	        {
                flip = true;
            }
	    }
	    if (!IsVertical)
	    {
	        if (IsWallAt(CurrentPointTile.x, CurrentPointTile.y - 1))
	        {
                flip = true;
            }
	    }

	    // Another block of the run may also mirror this run from its own Start; the guard in
	    // Mirror keeps each block flipped only once.
	    if (flip)
	    {
            foreach (var other in brotherObstacles)
                other.Mirror();
	        Mirror();
            }
    }

    protected void Mirror()
    {
        if (_mirrored)
            return;
        // Vertical blocks are mirrored by negating the x scale, horizontal ones by negating the y
        // scale.
        Vector3 originalScale = transform.localScale;
        Vector2 goalScale;
        if (IsVertical)
            goalScale = new Vector2(-originalScale.x, originalScale.y);
        else
            goalScale = new Vector2(originalScale.x, -originalScale.y);
        SetScale(goalScale);
        _mirrored = true;
    }

	private ObstacleBlock SimilarObstacleAt(IntVector2 tile)
	{
	    List<Block> list = Grid.GetBlockListCopyAt(tile);
	    Block found = list.FirstOrDefault(block => block.CompareTag(tag));
	    if (found != null)
	        return found as ObstacleBlock;
        return null;
	}

	/// <summary>
	/// Unlike IsObstacleAt, an off-grid position counts as a wall, so a run at the grid edge is
	/// mirrored as if walled.
	/// </summary>
	private bool IsWallAt(int x, int y)
	{
		IntVector2 position = new IntVector2(x, y);
		if (!Grid.IsValidPosition(position))
		    return true;

		var list = Grid.GetBlockListCopyAt(position);
		return list.Exists(block => block.tag == "WallBlock");
	}

    /// <summary>
    /// Every hit, whatever its direction, yields a bump action at the given priority.
    /// </summary>
    public override Action HitContract(Direction direction, int priority)
    {
        return new Action(this, Action.ActionType.OBSTACLE_BUMP, priority);
    }

    public override void DoAction(Action action)
    {
        if (action.Type == Action.ActionType.OBSTACLE_BUMP)
        {
            // Bumping every brother as well makes the whole run move as one.
            StartBump();
            foreach (var other in brotherObstacles)
                other.StartBump();
        }
        else
            base.DoAction(action);
    }

    private void StartBump()
    {
        StartCoroutine(BumpCoroutine());
    }

    IEnumerator BumpCoroutine()
    {
        // The rise is a quarter of the local y scale, e.g. 0.5 units at scale 2, reached over
        // 0.075 s and undone over another 0.075 s.
        float BumpHeight = 0.25f*transform.localScale.y;
        // Starts from the tile's world position rather than the current transform, and
        // Vector3.Lerp clamps t at 1, so each half ends exactly on its target.
        Vector3 originalPosition = Grid.TilePositionToWorldPosition(CurrentPointTile);
        Vector3 goalPosition = originalPosition;
        goalPosition.y += BumpHeight;
        float time = 0;
        while (time < 0.075f)
        {
            yield return null;
            time += Time.deltaTime;
            transform.position = Vector3.Lerp(originalPosition, goalPosition, time / .075f);
        }
        time = 0;
        while (time < 0.075f)
        {
            yield return null;
            time += Time.deltaTime;
            transform.position = Vector3.Lerp(goalPosition, originalPosition, time / .075f);
        }
    }
}
