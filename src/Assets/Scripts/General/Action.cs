using System.Collections.Generic;
using System.Text;

// What one block does in a tick, with what it causes in other blocks (its Children) in the same tree.
public class Action {

	public enum ActionType {
		NOOP,
		MOVE,
		MOVE_AND_FALL,
		WALL_BUMP,
		FALL,
		DEATH,
		BIRTH,
		LOSE_HEALTH,
		OBSTACLE_BUMP,
		TELEPORT,
		SWAP_FAMILIAR,
		TOGGLE_WALL,
		TOGGLE_OBJECT_ABOVE,
		TOGGLE_NO_OBJECT_ABOVE,
		TOGGLE_MAGNET,
		MAGNET_UPDATE,
		MONSTER_ANIM_NEARBY_UPDATE
	}

	// How two action trees that act on the same block are settled (see Resolve).
	public enum Resolution {
		INVALID,
		KEEP_LEFT,
		KEEP_RIGHT,
		KEEP_ALL,
		CLIP_LEFT,
		CLIP_RIGHT,
		MERGE
	}

	/// <summary>
	/// Children is never null: a null list becomes an empty one.
	/// </summary>
	public Action(Block actor, ActionType type, int priority) : this(actor, type, priority, null) {
	}

	public Action(Block actor, ActionType type, int priority, List<Action> children) {
		Actor = actor;
		Type = type;
		Priority = priority;
		// Only the move, wall-bump and move-and-fall factories set a direction; the object
		// initializers there run after this line.
		MoveDirection = Direction.None;
		Children = children ?? new List<Action>();
	}

	public Block Actor { get; private set; }
	public ActionType Type { get; private set; }
	public int Priority { get; private set; }
	public Direction MoveDirection { get; private set; }
	public Block SecondaryActor { get; private set; }
	public List<Action> Children { get; private set; }
	public bool IsClipped { get; private set; }

	/// <summary>The block that pushes the actor, when this move is a push.</summary>
	public MovableBlock PushingBlock { get; set; }

	public bool IsPushed {
		get { return PushingBlock != null; }
	}

	/// <summary>Whether doing this action changes the board, so that the move can be undone.</summary>
	public bool IsUndoable {
		get {
			switch (Type) {
			case ActionType.MOVE:
				// A move in direction None, as CreateMoveNoneAction makes, changes nothing and is
				// not undoable.
				return MoveDirection != Direction.None;
			case ActionType.NOOP:
			case ActionType.WALL_BUMP:
			case ActionType.OBSTACLE_BUMP:
			case ActionType.MAGNET_UPDATE:
			case ActionType.MONSTER_ANIM_NEARBY_UPDATE:
			case ActionType.TOGGLE_OBJECT_ABOVE:
			case ActionType.TOGGLE_NO_OBJECT_ABOVE:
				return false;
			// Every other type, such as DEATH, FALL or TELEPORT, changes the board.
			default:
				return true;
			}
		}
	}

	/// <summary>A clipped action does nothing itself; its children still run.</summary>
	public void Clip() {
		// Being a NOOP, a clipped action is not undoable and Resolve lets it stand beside
		// anything; its Children stay in place.
		IsClipped = true;
		Type = ActionType.NOOP;
	}

	/// <summary>
	/// Settles two trees that both act on one block: left is the tree met later, right the earlier one.
	/// A no-op conflicts with nothing; two moves in one direction are one move (the later is clipped);
	/// otherwise the higher priority keeps its tree, and equal priorities that disagree cancel both.
	/// </summary>
	public static Resolution Resolve(Action left, Action right) {
		// Checked first, so a clipped action never conflicts.
		if (left.Type == ActionType.NOOP || right.Type == ActionType.NOOP) {
			return Resolution.KEEP_ALL;
		}
		// Only plain MOVE merges this way; a MOVE_AND_FALL in the same direction goes on to the
		// priority checks.
		if (left.Type == ActionType.MOVE && right.Type == ActionType.MOVE && left.MoveDirection == right.MoveDirection) {
			return Resolution.CLIP_LEFT;
		}
		// E.g. priority 10 against 0 keeps the left tree.
		if (left.Priority > right.Priority) {
			return Resolution.KEEP_LEFT;
		}
		if (left.Priority < right.Priority) {
			return Resolution.KEEP_RIGHT;
		}
		// Equal priorities with different types or directions give INVALID.
		return Resolution.INVALID;
	}

	public static Action CreateSimpleAction(ActionType type, Block actor) {
		// Priority 0, so any action with a positive priority beats it.
		return new Action(actor, type, 0);
	}

	public static Action CreateNoOpAction(Block actor, int priority) {
		return new Action(actor, ActionType.NOOP, priority);
	}

	public static Action CreateNoOpAction(Block actor, int priority, List<Action> children) {
		return new Action(actor, ActionType.NOOP, priority, children);
	}

	public static Action CreateMoveAction(Block actor, int priority, Direction direction) {
		return CreateMoveAction(actor, priority, direction, null);
	}

	public static Action CreateMoveAction(Block actor, int priority, Direction direction, List<Action> children) {
		return new Action(actor, ActionType.MOVE, priority, children) { MoveDirection = direction };
	}

	public static Action CreateMoveNoneAction(Block actor, int priority) {
		return CreateMoveAction(actor, priority, Direction.None);
	}

	public static Action CreateMoveAgainstWallAction(Block actor, Block wall, int priority, Direction direction) {
		return new Action(actor, ActionType.WALL_BUMP, priority) { MoveDirection = direction, SecondaryActor = wall };
	}

	public static Action CreateMoveAndFallAction(Block actor, int priority, Direction direction) {
		return new Action(actor, ActionType.MOVE_AND_FALL, priority) { MoveDirection = direction };
	}

	public static Action CreateTeleportAction(Block actor, int priority) {
		return new Action(actor, ActionType.TELEPORT, priority);
	}

	public static Action CreateSwapFamiliarAction(Block actor, int priority) {
		return new Action(actor, ActionType.SWAP_FAMILIAR, priority);
	}

	public static Action CreateToggleWallAction(Block actor) {
		return new Action(actor, ActionType.TOGGLE_WALL, 0);
	}

	public static Action CreateToggleObjectAboveAction(Block actor) {
		return new Action(actor, ActionType.TOGGLE_OBJECT_ABOVE, 0);
	}

	public static Action CreateToggleNoObjectAboveAction(Block actor) {
		return new Action(actor, ActionType.TOGGLE_NO_OBJECT_ABOVE, 0);
	}

	public static Action CreateToggleMagnetAction(Block actor, int priority, List<Action> children) {
		return new Action(actor, ActionType.TOGGLE_MAGNET, priority, children);
	}

	public static Action CreateMagnetUpdateAction(Block actor, int priority, List<Action> children) {
		return new Action(actor, ActionType.MAGNET_UPDATE, priority, children);
	}

	public static Action CreateMonsterAnimationNearbyUpdateAction(Block actor, int priority) {
		return new Action(actor, ActionType.MONSTER_ANIM_NEARBY_UPDATE, priority);
	}

	public override string ToString() {
		StringBuilder builder = new StringBuilder();
		AppendTo(builder, 0);
		return builder.ToString();
	}

	private void AppendTo(StringBuilder builder, int depth) {
		// Two spaces of indent per tree level.
		builder.Append(' ', depth * 2).Append(Type);
		if (IsClipped) {
			builder.Append(" (clipped)");
		}
		builder.AppendFormat(" {0} priority={1}", Actor, Priority);
		if (MoveDirection != Direction.None) {
			// Printed as the unit vector.
			builder.AppendFormat(" direction={0}", MoveDirection.UnitIntVector);
		}
		if (IsPushed) {
			builder.AppendFormat(" pushed by {0}", PushingBlock);
		}
		foreach (Action child in Children) {
			builder.AppendLine();
			child.AppendTo(builder, depth + 1);
		}
	}
}
