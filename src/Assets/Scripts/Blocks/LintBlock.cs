using UnityEngine;

/// <summary>
/// Dust: it moves only while it is pushed, and a dust that reaches a rug is swept under it.
/// Its extra data is the number of bunnies it holds (1 when not given).
/// </summary>
public class LintBlock : MovableBlock
{
    private const int SweepPriority = 10;

    public int Count
    {
        get
        {
            int count;
            // A missing or non-numeric ExtraData counts as 1 bunny.
            return int.TryParse(ExtraData, out count) ? count : 1;
        }
    }

    public override Action GeneralContract()
    {
        if (Alive && IsOnRug())
        {
            // like a fall into a pit, going under the rug beats a push or a magnet's pull.
            return new Action(this, Action.ActionType.DEATH, SweepPriority);
        }
        return base.GeneralContract();
    }

    public override Action PushContract(Direction direction, int priority, MovableBlock blockPushing)
    {
        if (IsOnRug())
        {
            // it is being swept: it no longer stands in the way.
            return null;
        }
        Action moveAction = TryCreateMoveAction(direction, priority);
        moveAction.PushingBlock = blockPushing;
        return moveAction;
    }

    /// <summary>
    /// Dust can never be dragged, so it moves only when pushed.
    /// </summary>
    public override bool CanDrag()
    {
        return false;
    }

    /// <summary>
    /// Dust only goes into a pit when it is pushed there; the pit then takes it.
    /// </summary>
    public override bool ShouldFallIn(Block block)
    {
        return false;
    }

    public override void DoAction(Action action)
    {
        // The bunnies it holds come off the grid's count before the death itself is done, e.g. a
        // dust holding 2 takes 2 off.
        if (action.Type == Action.ActionType.DEATH)
        {
            Grid.DecrementLint(Count);
            // Asks for another tick so the grid acts on the lower count.
            Grid.SuggestTick();
        }
        base.DoAction(action);
    }

    private bool IsOnRug()
    {
        return Grid.IsTaggedBlockAt(CurrentPointTile.x, CurrentPointTile.y, Globals.Tags.RugBlock);
    }
}
