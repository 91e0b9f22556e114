using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayTests
    {
        [Fact]
        public void SweepingAllDustUnderTheRugAndRestingThereBeatsTheLevel()
        {
            GridManager grid = TestGame.StartTestLevel("Play/sweep");

            TestGame.Play("swipe 5 1 W", "wait 3");

            Assert.Equal(0, grid.NumberOfDirtBlocksLeft);
            FinishLevelScreenController finish = Object.FindObjectOfType<FinishLevelScreenController>();
            Assert.Equal(3, finish.DustCollected);
            Assert.Equal(3, GameState.Singleton.GetDustProgressForLevel(0, 0));
            TestGame.AssertNoErrors();
        }
    }
}
