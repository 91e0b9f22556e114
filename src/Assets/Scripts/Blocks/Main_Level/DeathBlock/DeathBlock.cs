/*
 * Shows a pit tile and supplies the rule for blocks that stand on it. Start runs the base setup
 * first, which assigns Grid and CurrentPointTile. It then picks a sprite from which of the four
 * orthogonal neighbours are also DeathBlock-tagged, and spawns corner pieces on diagonal tiles.
 * GeneralContract collects the fall contracts of the other live blocks on this tile into one NOOP
 * action.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Death block class
/// </summary>
public class DeathBlock : Block {

	public Sprite SpriteSingle;
	public Sprite SpriteNoSides;
	public Sprite SpriteN;
	public Sprite SpriteS;
	public Sprite SpriteE;
	public Sprite SpriteW;
	public Sprite SpriteNE;
	public Sprite SpriteNW;
	public Sprite SpriteSE;
	public Sprite SpriteSW;
	public Sprite SpriteHorizontalW;
	public Sprite SpriteHorizontalE;
	public Sprite SpriteHorizontalMid;
	public Sprite SpriteVerticalN;
	public Sprite SpriteVerticalS;
	public Sprite SpriteVerticalMid;

	public GameObject CornerPrefabNE;
	public GameObject CornerPrefabNW;
	public GameObject CornerPrefabSE;
	public GameObject CornerPrefabSW;

	protected override void Start(){
		base.Start();
		// HandleSprites reads Grid and CurrentPointTile, so it must run after base.Start(), which
		// assigns both.
		HandleSprites();
	}

	private void HandleSprites() {
		int x = CurrentPointTile.x;
		int y = CurrentPointTile.y;

		//collect info to match it with a sprite
		bool pitN = IsThereAPitAt(x, y+1);
		bool pitS = IsThereAPitAt(x, y-1);
		bool pitW = IsThereAPitAt(x-1, y);
		bool pitE = IsThereAPitAt(x+1, y);
		Sprite sprite = GetComponent<SpriteRenderer>().sprite;

		// Each of the 16 neighbour combinations has its own branch. A sprite is named for the
		// sides that are not pit, e.g. no pit north but pits south, east and west selects SpriteN,
		// and pits only west and south select SpriteNE.
		if(!pitN && !pitS && !pitE && !pitW) {
			sprite = SpriteSingle;
		} else if(pitN && pitS && pitE && pitW) {
			sprite = SpriteNoSides;
		} else if(!pitN && pitS && pitE && pitW) {
			sprite = SpriteN;
		} else if(pitN && !pitS && pitE && pitW) {
			sprite = SpriteS;
		} else if(pitN && pitS && !pitE && pitW) {
			sprite = SpriteE;
		} else if(pitN && pitS && pitE && !pitW) {
			sprite = SpriteW;
		} else if(!pitN && !pitS && pitE && pitW) {
			sprite = SpriteHorizontalMid;
		} else if(pitN && pitS && !pitE && !pitW) {
			sprite = SpriteVerticalMid;
		} else if(!pitN && pitS && !pitE && pitW) {
			sprite = SpriteNE;
		} else if(!pitN && pitS && pitE && !pitW) {
			sprite = SpriteNW;
		} else if(pitN && !pitS && !pitE && pitW) {
			sprite = SpriteSE;
		} else if(pitN && !pitS && pitE && !pitW) {
			sprite = SpriteSW;
		} else if(pitN && !pitS && !pitE && !pitW) {
			sprite = SpriteVerticalS;
		} else if(!pitN && pitS && !pitE && !pitW) {
			sprite = SpriteVerticalN;
		} else if(!pitN && !pitS && pitE && !pitW) {
			sprite = SpriteHorizontalW;
		} else if(!pitN && !pitS && !pitE && pitW) {
			sprite = SpriteHorizontalE;
		} else {
			Debug.LogError("what happened?");
		}

		GetComponent<SpriteRenderer>().sprite = sprite;

		//Check for corners
		bool pitNE = IsThereAPitAt(x+1, y+1);
		bool pitNW = IsThereAPitAt(x-1, y+1);
		bool pitSE = IsThereAPitAt(x+1, y-1);
		bool pitSW = IsThereAPitAt(x-1, y-1);

		if(pitN && pitE && !pitNE) {
			MakeCorner(CornerPrefabSW, x+1, y+1);
		}
		if(pitN && pitW && !pitNW) {
			MakeCorner(CornerPrefabSE, x-1, y+1);
		}
		if(pitS && pitE && !pitSE) {
			MakeCorner(CornerPrefabNW, x+1, y-1);
		}
		if(pitS && pitW && !pitSW) {
			MakeCorner(CornerPrefabNE, x-1, y-1);
		}

	}

	private void MakeCorner(GameObject prefab, int xPos, int yPos) {
		// InstantiateChild parents the corner to this block and records it in childObjects, so
		// Kill destroys it along with the pit. Its world position is then overwritten so it sits
		// on the diagonal tile instead of the block's origin.
		GameObject corner = InstantiateChild(prefab);
		Vector3 pos = Grid.TilePositionToWorldPosition(new IntVector2(xPos, yPos));
		corner.transform.position = pos;
	}

	public override Action GeneralContract() {
		// Works on a copy of the blocks at this tile and skips dead ones and this pit. Only
		// actions whose Type is FALL are kept, so a block whose FallContract returns null or
		// another type adds nothing.
		List<Block> blockList = Grid.GetBlockListCopyAt(CurrentPointTile);
		List<Action> actionList = new List<Action>();

		//check the contract of whats here
		//if its a normal block then it is like theres a fall action
		//if its a death block then its a noop
		//if its a goalblock then its a noop
		foreach(Block b in blockList) {
			if(!b.Alive || b == this)
				continue;

			Action fallContract = GetFallContract(b);

			if(fallContract != null && fallContract.Type == Action.ActionType.FALL) {
				actionList.Add(fallContract);
			}
		}

		//ignore the rest if there are more blocks here
		if(actionList.Count > 0) {
			return new Action(this, Action.ActionType.NOOP, 0, actionList);
		}
	
		return null;
	}

	/// <summary>
	/// Asks with killsFamiliars false and priority 10. Both this and IsThereAPitAt are virtual, so
	/// subclasses can change the fall rule or what counts as a neighbouring pit.
	/// </summary>
	protected virtual Action GetFallContract(Block block) {
		return block.FallContract(false, 10);
	}
	protected virtual bool IsThereAPitAt(int x, int y) {
		return Grid.IsTaggedBlockAt(x, y, "DeathBlock");
	}

}
