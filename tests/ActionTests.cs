/*
 * Checks Action.Resolve, which compares two action trees acting on one block and returns a
 * Resolution, together with Clip and IsUndoable. Most cases are built with the static factory
 * methods, and Move gives each move a DEATH child so that the tests can see what clipping does to
 * a tree's children. The higher priority number wins.
 */
using System.Collections.Generic;
using Xunit;
using static Action;

namespace Tests
{
    /// <summary>The rules that settle two action trees acting on one block in a tick.</summary>
    public class ActionTests
    {
        private static Action Move(Direction direction, int priority)
        {
            // The DEATH child gives the move a non-empty Children list, which the clip test checks
            // survives Clip.
            return CreateMoveAction(null, priority, direction, new List<Action> { CreateSimpleAction(ActionType.DEATH, null) });
        }

        [Fact]
        public void TwoMovesOneWayAreOneMoveAndTheLaterIsClippedButKeepsItsChildren()
        {
            Action later = Move(Direction.East, 0);
            Action earlier = Move(Direction.East, 1);

            // Same direction and both moving: the left (priority 0) is clipped, not dropped, and
            // Clip turns it into a NOOP that is no longer undoable while its single child stays.
            Assert.Equal(Resolution.CLIP_LEFT, Resolve(later, earlier));
            later.Clip();
            Assert.Equal(ActionType.NOOP, later.Type);
            Assert.False(later.IsUndoable);
            Assert.Single(later.Children);
        }

        [Fact]
        public void TheHigherPriorityKeepsItsTreeAndEqualPrioritiesThatDisagreeCancelBoth()
        {
            Action fall = new Action(null, ActionType.FALL, 10);
            Action push = Move(Direction.North, 2);
            Action pull = Move(Direction.South, 1);

            // Fall at priority 10 beats push at 2, so the left is kept; pull at 1 loses to push at
            // 2, so the right is kept whichever side holds the winner.
            Assert.Equal(Resolution.KEEP_LEFT, Resolve(fall, push));
            Assert.Equal(Resolution.KEEP_RIGHT, Resolve(pull, push));
            // At equal priority, moves that disagree are INVALID, whether they point opposite ways
            // or are a move-and-fall against a plain move the same way.
            Assert.Equal(Resolution.INVALID, Resolve(Move(Direction.West, 0), Move(Direction.East, 0)));
            Assert.Equal(Resolution.INVALID, Resolve(CreateMoveAndFallAction(null, 0, Direction.East), Move(Direction.East, 0)));
        }

        [Fact]
        public void ANoOpConflictsWithNothing()
        {
            // A NOOP leaves both trees in place whatever the priorities, on either side of the
            // call.
            Assert.Equal(Resolution.KEEP_ALL, Resolve(CreateNoOpAction(null, 0), Move(Direction.East, 5)));
            Assert.Equal(Resolution.KEEP_ALL, Resolve(new Action(null, ActionType.DEATH, 0), CreateNoOpAction(null, 10)));
        }

        [Fact]
        public void OnlyActionsThatChangeTheBoardAreUndoable()
        {
            Assert.True(Move(Direction.East, 0).IsUndoable);
            // Moving nowhere, bumping a wall and magnet or nearby-monster updates change nothing
            // on the board, so undo skips them.
            Assert.False(CreateMoveNoneAction(null, 0).IsUndoable);
            Assert.False(CreateMoveAgainstWallAction(null, null, 0, Direction.East).IsUndoable);
            Assert.False(CreateMagnetUpdateAction(null, 0, null).IsUndoable);
            Assert.False(CreateMonsterAnimationNearbyUpdateAction(null, 0).IsUndoable);
            Assert.True(CreateToggleWallAction(null).IsUndoable);
            Assert.True(CreateSwapFamiliarAction(null, 0).IsUndoable);
            Assert.True(CreateTeleportAction(null, 0).IsUndoable);
            Assert.True(new Action(null, ActionType.FALL, 10).IsUndoable);
            // Children is a list even for an action built without any.
            Assert.NotNull(new Action(null, ActionType.DEATH, 0).Children);
        }
    }
}
