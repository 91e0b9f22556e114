/*
 * Plays levels through TestGame commands and checks what they lead to: the board text, sounds,
 * analytics events, saved progress, achievements and the screens that follow. StartLevel opens a
 * shipped level by pack and index, and StartTestLevel opens a named test level, optionally as a
 * given pack and level. SoundsPlayed counts entries in Host.Sounds, so tests read a count before
 * an action and compare the increase afterwards.
 */
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Playing a level from its start to its end, as the player does through the main scene.</summary>
    public class PlayTests
    {
        private static int SoundsPlayed(string name)
        {
            // Only entries exactly equal to "AudioManager." followed by the given name count.
            return Host.Sounds.Count(sound => sound == "AudioManager." + name);
        }

        [Fact]
        public void ALevelLoadsWithItsBlocksThePacksThemeAndItsNumber()
        {
            // Pack index 1 with level 0 shows as "2 - 1", so both numbers are shown one-based.
            GridManager grid = TestGame.StartLevel(1, 0);
            TestGame.Play("wait 1");

            Assert.Contains("I", TestGame.Board());
            Assert.Equal("MonstersThemeFloor", grid.GetComponent<MeshRenderer>().material.mainTexture.name);
            // At least one outside wall must exist so the All check below cannot pass on an empty
            // array.
            SpriteRenderer[] outside = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name == "OutsideWall(Clone)").ToArray();
            Assert.NotEmpty(outside);
            Assert.All(outside, r => Assert.Equal("MonstersThemeOutside", r.sprite.name));
            Assert.Contains(TestGame.Find<MusicManager>().GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "MonstersThemeMusic");
            Text number = TestGame.Find<Text>("LevelNumber");
            Assert.Equal("2 - 1", number.text);
            Assert.Equal(1f, number.color.a);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheBroomSlidesUntilBlockedAndPushesDustOnlyWhileItPushes()
        {
            TestGame.StartTestLevel("Play/dust_row");
            // Counting first means only this swipe's wall bump is measured.
            int bumps = SoundsPlayed("BroomHitsWall");

            // Swiped west from (7, 1), the broom stops at x 4 beside the three L blocks; swiped
            // back east, it ends at x 7 while the L blocks stay where they were.
            TestGame.Play("swipe 7 1 W");
            Assert.Equal("WWWWWWWWW|WLLLI...W|WWWWWWWWW", TestGame.Board());
            Assert.Equal(bumps + 1, SoundsPlayed("BroomHitsWall"));

            TestGame.Play("swipe 4 1 E");
            Assert.Equal("WWWWWWWWW|WLLL...IW|WWWWWWWWW", TestGame.Board());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void DustSweptUnderTheRugCountsItsBunniesAndTheRestingBroomBeatsTheLevelOnce()
        {
            GridManager grid = TestGame.StartTestLevel("Play/one_bunny");
            // The level counts as pack 0, level 3, which the analytics ids show as 01-04; three
            // bunnies are stored first, so the save check below shows that a one-bunny finish does
            // not lower it.
            GameState.Singleton.SetProgressForLevel(0, 3, 3);
            GameAnalytics.Events.Clear();
            int dirtSounds = SoundsPlayed("Dirt1");

            TestGame.Play("swipe 5 1 W", "wait 2");

            Assert.Equal(2, grid.NumberOfDirtBlocksLeft);
            // Two Dirt1 plays are expected: one from the sweep and one from the finish screen's
            // first bunny.
            Assert.Equal(dirtSounds + 2, SoundsPlayed("Dirt1")); // the sweep, then the finish screen's first bunny
            FinishLevelScreenController finish = TestGame.Find<FinishLevelScreenController>();
            Assert.Equal(1, finish.DustCollected);
            Assert.Contains("text FinishLevelScreen/WinMessage_12/WinText_12: Good job!", TestGame.Game.Screen.Current());
            Assert.Single(GameAnalytics.Events, e => e.Id == "Levels:01-04:Finish");
            Assert.Single(GameAnalytics.Events, e => e.Id == "Levels:01-04:DirtCollected" && e.Value == 1f);
            // A fresh GameState loaded from storage shows what was actually saved, not what is
            // held in memory.
            GameState saved = new GameState();
            saved.Load();
            Assert.Equal(3, saved.GetDustProgressForLevel(0, 3));

            // After the finish, a further swipe leaves the broom at (1, 1), so the beaten level
            // does not play on.
            TestGame.Play("swipe 1 1 E");
            Assert.Equal(new IntVector2(1, 1), TestGame.Find<ItalyBlock>().CurrentPointTile);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ACleanSweepOfAPacksLastLevelWithoutUndoUnlocksItsAchievements()
        {
            // Index 23 is the last level of pack 0; giving levels 0 to 22 one bunny each means
            // finishing this one completes the pack.
            TestGame.StartTestLevel("Last/sweep", 0, 23);
            for (int level = 0; level < 23; level++)
            {
                GameState.Singleton.SetProgressForLevel(0, level, 1);
            }

            TestGame.Play("swipe 5 1 W", "wait 2");

            Assert.Contains("text FinishLevelScreen/WinMessage_3/WinText_3: Clean sweep!", TestGame.Game.Screen.Current());
            Assert.True(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.LastLevelNoUndo));
            Assert.True(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.CompletePacks[0]));
            Assert.False(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.CompletePacks[1]));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheFinishScreensChoicesRestartUndoAndGoOn()
        {
            GridManager grid = TestGame.StartTestLevel("Play/sweep");
            string start = TestGame.Board();

            // Each round sweeps, waits for the finish screen, presses one of its buttons and waits
            // for the board to rebuild; Undo and Restart both bring back the starting board, with
            // three dirt blocks again for Undo.
            TestGame.Play("swipe 5 1 W", "wait 2", "click FinishLevelScreen/UndoButton", "wait 1");
            Assert.Equal(start, TestGame.Board());
            Assert.Equal(3, grid.NumberOfDirtBlocksLeft);

            TestGame.Play("swipe 5 1 W", "wait 2", "click FinishLevelScreen/RestartButton", "wait 1");
            Assert.Equal(start, TestGame.Board());
            Assert.True(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.RestartLevel));

            // Play moves on to pack 1's second level, which has a different board.
            TestGame.Play("swipe 5 1 W", "wait 2", "click PlayButton", "wait 1");
            Assert.Equal("1 - 2", TestGame.Find<Text>("LevelNumber").text);
            Assert.Equal("WWWWWWWWW|W..LL.LIW|WWWWWWWWW", TestGame.Board());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void AfterAPacksLastLevelNextGoesToTheNextPacksLevelSelectAndAfterTheLastPackToComingSoon()
        {
            TestGame.StartTestLevel("Last/sweep", 0, 23);
            // From pack 0's last level, Play opens the level select for pack index 1 on page 2;
            // from pack 3's last level it reaches page 5, which shows the coming-soon text with
            // its line breaks as " / ".
            TestGame.Play("swipe 5 1 W", "wait 2", "click PlayButton", "wait 2");
            Assert.Equal(Globals.Scenes.LevelSelect, Host.SceneName);
            Assert.Equal(1, Globals.CurrentLevelPackIndex);
            Assert.Contains("page: 2", TestGame.Game.Screen.Current());

            TestGame.StartTestLevel("Last/sweep", 3, 23);
            TestGame.Play("swipe 5 1 W", "wait 2", "click PlayButton", "wait 2");
            Assert.Contains("page: 5", TestGame.Game.Screen.Current());
            Assert.Contains(": " + LocalizationManager.GetString(DBSString.ComingSoon).Replace("\n", " / "), TestGame.Game.Screen.Current());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void UndoStepsBackOneMoveAtATimeAndThePauseMenuRestarts()
        {
            TestGame.StartTestLevel("Play/dust_row");
            Button undo = TestGame.Find<Button>("UndoButton");
            string start = TestGame.Board();
            // Undo starts disabled and turns on once a move is made; each press of it, or of the
            // back key, steps back one swipe, and after both swipes are undone it is disabled
            // again.
            Assert.False(undo.interactable);

            TestGame.Play("swipe 7 1 W", "swipe 4 1 E");
            Assert.True(undo.interactable);
            TestGame.Play("click UndoButton");
            Assert.Equal("WWWWWWWWW|WLLLI...W|WWWWWWWWW", TestGame.Board());
            TestGame.Play("key back");
            Assert.Equal(start, TestGame.Board());
            Assert.False(undo.interactable);

            // Restarting from the pause menu also brings back the starting board.
            TestGame.Play("swipe 7 1 W", "click PauseButton", "click PausePanel/RestartButton", "wait 1");
            Assert.Equal(start, TestGame.Board());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void FallingIntoAPitFailsTheLevelUntilUndoRestoresTheBoard()
        {
            GridManager grid = TestGame.StartTestLevel("Play/pit");
            string start = TestGame.Board();
            Transform undo = TestGame.Find<Transform>("UndoButton");
            // The undo button's scale is kept so the check below can show that it changes when the
            // level fails.
            Vector3 undoScale = undo.localScale;

            TestGame.Play("swipe 7 1 W", "wait 1");

            // A failed level unlocks HoleInOne, turns sprites grayscale with _EffectAmount above
            // 0.9, and drops the playing music's pitch below 0.5; undo then clears the failure and
            // brings back the starting board.
            Assert.True(grid.IsFailed());
            Assert.Equal("WWWWWWWWW|WRP.....W|WWWWWWWWW", TestGame.Board());
            Assert.True(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.HoleInOne));
            Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), r => r.material.name.StartsWith("GridManager.GrayscaleMaterial") && r.material.GetFloat("_EffectAmount") > 0.9f);
            Assert.Contains(TestGame.Find<MusicManager>().GetComponents<AudioSource>(), s => s.isPlaying && s.pitch < 0.5f);
            Assert.NotEqual(undoScale, undo.localScale);

            TestGame.Play("click UndoButton", "wait 1");
            Assert.False(grid.IsFailed());
            Assert.Equal(start, TestGame.Board());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TutorialsShowOnTheirBlocksAndGoOnceThePlayerHasMoved()
        {
            TestGame.StartTestLevel("Play/tutorials");
            TestGame.Play("wait 1");
            // Before any move, the drag and push tutorials show and the rug tutorial's animator is
            // off; after the swipe the drag tutorial can no longer be found and the rug animator
            // is on.
            Assert.True(TestGame.Find<DragCursorTutorial>().GetComponent<SpriteRenderer>().enabled);
            Assert.True(TestGame.Find<DustPushTutorial>().GetComponent<SpriteRenderer>().enabled);
            Assert.False(TestGame.Find<RugDirtTutorial>().GetComponent<Animator>().enabled);

            TestGame.Play("swipe 6 2 S", "wait 1");

            Assert.Null(TestGame.Find<DragCursorTutorial>());
            Assert.True(TestGame.Find<DustPushTutorial>().GetComponent<SpriteRenderer>().enabled);
            Assert.True(TestGame.Find<RugDirtTutorial>().GetComponent<Animator>().enabled);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheScreenPrintShowsTheGridRowsThatChangedEvenWhereTwoRowsSwap()
        {
            TestGame.StartLevel(2, 21);   // Magnets' Either Or: its tap swaps the top and bottom rows
            TestGame.Play("swipe 6 3 S");
            // Play returns the printed grid rows that the tap changed, each indented by two
            // spaces.
            Assert.Equal("  Wmt....RW\n  WmT....RW", TestGame.Play("tap 2 1"));
        }

        [Fact]
        public void LevelsSwitchFromTheDropdownAndTheArrowKeysAndTicksCanBePrinted()
        {
            GridManager grid = TestGame.StartTestLevel("Play/sweep");
            grid.ShowLevelDropdown = true;
            grid.PrintActionTrees = true;

            // The test's key command refuses the editor's Shift and arrow keys and answers with
            // the keys it accepts, so PressLevelKey drives Host directly.
            Assert.StartsWith("keys: back, menu", TestGame.Play("key shift+right"));
            Assert.Equal("1 - 1", TestGame.Find<Text>("LevelNumber").text);
            // Shift with Right moves on one level; Ctrl with Right goes from 1 - 2 to 1 - 5; Shift
            // with Left then steps back to 1 - 4.
            PressLevelKey(KeyCode.LeftShift, KeyCode.RightArrow);
            Assert.Equal("1 - 2", TestGame.Find<Text>("LevelNumber").text);
            PressLevelKey(KeyCode.LeftControl, KeyCode.RightArrow);
            Assert.Equal("1 - 5", TestGame.Find<Text>("LevelNumber").text);
            PressLevelKey(KeyCode.LeftShift, KeyCode.LeftArrow);
            // With PrintActionTrees on, a move logs its action collection and a MOVE entry for the
            // broom.
            TestGame.Play("swipe 5 1 N");
            Assert.Contains(Host.Log, e => e.Message.Contains("CollectActions"));
            Assert.Contains(Host.Log, e => e.Message.StartsWith("MOVE [ItalyBlock"));

            // With ShowLevelDropdown on, the dropdown answers the pointer: one position shows a
            // GUI text of "  pit", and another returns the game to 1 - 1 from 1 - 4.
            TestGame.Play("point 50 10");
            Assert.Contains("  pit", Host.GuiTexts);
            TestGame.Play("point 50 60");
            Assert.Equal("1 - 1", TestGame.Find<Text>("LevelNumber").text);
            TestGame.AssertNoErrors();
        }

        /// <summary>Feeds one of the editor's level keys (Shift or Ctrl with an arrow) to the engine stand-in's input; the start passes only a phone's keys.</summary>
        private static void PressLevelKey(KeyCode modifier, KeyCode arrow)
        {
            // The modifier is held down across one Step so it counts together with the arrow
            // press, then released; the half-second wait lets the new level load before its number
            // is read.
            Host.HoldKey(modifier, true);
            Host.PressKey(arrow);
            Host.Step();
            Host.HoldKey(modifier, false);
            TestGame.Play("wait 0.5");
        }
    }
}
