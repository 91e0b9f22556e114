using System.Collections.Generic;
using System.Linq;
using DustBunnySweep;
using GameAnalyticsSDK;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Issue 6: pack select, level select, the loading screen, the pause menu and saved progress.</summary>
    public class SelectTests
    {
        /// <summary>
        /// Starts a scene at a pack (0-based) with bunnies swept three a level from the first pack's first level
        /// on, then the given bunnies for the levels after those.
        /// </summary>
        private static void StartWith(string scene, int pack, int bunnies, params int[] then)
        {
            Globals.SetCurrentPackIndex(pack);
            TestGame.Start(scene);
            GameState state = GameState.Singleton;
            List<int> levels = Enumerable.Range(0, (bunnies + 2) / 3).Select(l => Mathf.Min(3, bunnies - 3 * l)).Concat(then).ToList();
            for (int level = 0; level < levels.Count; level++)
            {
                state._DebugForceSetLevelProgress(level / GameState.LevelsPerPack, level % GameState.LevelsPerPack, levels[level]);
            }
            state._seenUnlockSkin = true;
            state._seenUnlocksWallpapers = 2;
            state.Save();
            Host.LoadScene(scene);
            TestGame.Game.Settle();
        }

        /// <summary>The object whose path from its root ends with the given path.</summary>
        private static GameObject Named(string path)
        {
            return Host.SceneObjects.Single(go => ScreenPrint.Path(go).EndsWith(path));
        }

        /// <summary>The settings and progress a new start of the program reads from the save folder.</summary>
        private static GameState Saved()
        {
            GameState saved = new GameState();
            saved.Load();
            return saved;
        }

        private static bool Shows(string line)
        {
            return PurchaseTests.Shows(line);
        }

        private static bool Answers(string button)
        {
            return PurchaseTests.Answers(button);
        }

        private static int Logged(string message)
        {
            return TestGame.LogSinceStart.Count(e => e.Message == message);
        }

        /// <summary>Runs frames until the scene is the given one; returns the scenes gone through, the first included.</summary>
        private static List<string> StepTo(string scene)
        {
            List<string> scenes = new List<string> { Host.SceneName };
            for (int frame = 0; frame < 300 && Host.SceneName != scene; frame++)
            {
                Host.Step();
                if (scenes.Last() != Host.SceneName)
                {
                    scenes.Add(Host.SceneName);
                }
            }
            Host.Wait(0.5f);
            return scenes;
        }

        [Fact]
        public void APackButtonOpensItsLevelSelectThroughTheLoadingScreen()
        {
            StartWith("main-menu", 0, 42);
            TestGame.Play("click PlayButton");
            TestGame.Game.Click("Pack2Button");

            Assert.Equal(new[] { "loading-screen", "Level_Select" }, StepTo("Level_Select"));
            Assert.Equal(1, Globals.CurrentLevelPackIndex);
            Assert.True(Shows("page: 2"));
            Assert.True(Answers("Pack2Page/Row1/Bunnies/BunnyButton[1] \"1\""));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void PacksOpenAtFortyBunniesAPackNumberAndTheirPadlockGoesAwayOnce()
        {
            StartWith("main-menu", 0, 79);
            PackSelectController packs = Only<PackSelectController>();
            TestGame.Play("click PlayButton", "wait 2");
            Assert.True(Shows("Pack1Collected: 72"));
            Assert.Same(packs.Pack1Complete, packs.Pack1Button.GetComponent<Image>().sprite);
            Assert.True(Shows("Pack2Collected: 7"));
            Assert.Same(packs.Pack2InProgress, packs.Pack2Button.GetComponent<Image>().sprite);
            Assert.True(Answers("PackSelect/Pack2Button"));
            Assert.False(packs.Pack2Padlock.gameObject.activeSelf);
            Assert.True(Shows("Pack3PadlockText: 79 / 80"));
            Assert.True(Shows("Pack4PadlockText: 79 / 120"));
            Assert.False(Shows("Pack3Button"));
            Assert.False(Shows("Pack3Collected"));
            Assert.Same(packs.Pack3Locked, packs.Pack3Button.GetComponent<Image>().sprite);
            Assert.Equal(1, Logged("unlocking pack 1"));

            GameState.Singleton.SetProgressForLevel(1, 2, 2);
            Host.LoadScene("main-menu");
            packs = Only<PackSelectController>();
            TestGame.Game.Settle();
            Assert.False(packs.Pack2Padlock.gameObject.activeSelf);
            Assert.True(packs.Pack3Padlock.gameObject.activeSelf);
            TestGame.Play("click PlayButton");
            Assert.True(Shows("Pack3PadlockText: 80 / 80"));
            TestGame.Play("wait 2");
            Assert.False(packs.Pack3Padlock.gameObject.activeSelf);
            Assert.True(Answers("PackSelect/Pack3Button"));
            Assert.True(Shows("Pack4PadlockText: 80 / 120"));
            Assert.Equal(1, Logged("unlocking pack 1"));
            Assert.Equal(1, Logged("unlocking pack 2"));
            Assert.Equal(2, Saved()._seenUnlocksMainMenu);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void APlayableLevelsButtonLoadsItThroughTheLoadingScreen()
        {
            StartWith("Level_Select", 0, 3);
            TestGame.Game.Click("Row1/Bunnies/BunnyButton[2]");

            Assert.Equal(new[] { "loading-screen", "main" }, StepTo("main"));
            Assert.Equal("1 - 2", TestGame.Find<Text>("LevelNumber").text);
            Assert.Contains("|WR.L.B.IW|", TestGame.Board());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void EachLevelButtonShowsItsBunniesTheNextLevelOrALockAndALockedPacksLevelsStayShut()
        {
            StartWith("Level_Select", 0, 0, 3, 1, 0, 2);

            string[] expected = { "BunnyButton3", "BunnyButton1", "BunnyButtonUnlocked", "BunnyButton2", "BunnyButtonUnlocked", "BunnyButtonLocked" };
            for (int level = 0; level < expected.Length; level++)
            {
                string button = string.Format("Pack1Page/Row{0}/Bunnies/BunnyButton[{1}]", level / 4 + 1, level % 4 + 1);
                Assert.Equal(expected[level], Named(button).GetComponent<Image>().sprite.name);
                Assert.Equal(expected[level] == "BunnyButtonUnlocked", Named(button + "/UnlockedEffect").activeSelf);
                Assert.Equal(expected[level] != "BunnyButtonLocked", Answers(button + " \"" + (level + 1) + "\""));
            }

            TestGame.Play("click Page2Button");
            Assert.True(Shows("Pack2Page/Row1/Bunnies/BunnyButton[1] \"1\" (off)"));
            Assert.Equal("BunnyButtonLocked", Named("Pack2Page/Row1/Bunnies/BunnyButton[1]").GetComponent<Image>().sprite.name);
            TestGame.AssertNoErrors();
        }

        private static int[] Dots()
        {
            return Enumerable.Range(1, 5).Where(page => Named("Canvas/FilledDot" + page).activeSelf).ToArray();
        }

        [Fact]
        public void PageButtonsAndDragsTurnThePagesWithTheirDotsUpToComingSoonWhichLinksToFacebook()
        {
            StartWith("Level_Select", 0, 0);
            Assert.Equal(new[] { 1 }, Dots());

            TestGame.Play("click Page3Button");
            Assert.True(Shows("page: 3"));
            Assert.Equal(new[] { 3 }, Dots());
            TestGame.Play("drag -800");
            Assert.True(Shows("page: 4"));
            Assert.True(Shows("Pack4Page/Padlock/PadlockText: 0 / 120"));
            TestGame.Play("drag 20");
            Assert.True(Shows("page: 4"));
            TestGame.Play("drag -800");
            Assert.True(Shows("page: 5"));
            Assert.Equal(new[] { 5 }, Dots());
            Assert.True(Shows("TextComingSoon: " + LocalizationManager.GetString(DBSString.ComingSoon).Replace("\n", " / ")));
            Assert.True(Shows("TextFollowOnFacebook: " + LocalizationManager.GetString(DBSString.FollowFacebook).Replace("\n", " / ")));
            TestGame.Play("drag -800");
            Assert.True(Shows("page: 5"));

            TestGame.Play("click FacebookButton");
            Assert.Equal("https://www.facebook.com/ExampleGamePage", Host.OpenedUrls.Last());
            Assert.Contains(GameAnalytics.Events, e => e.Id == "Menu:LevSelFacebook:Clicked");
            TestGame.Play("drag 800");
            Assert.True(Shows("page: 4"));
            Assert.Equal(new[] { 4 }, Dots());

            TestGame.Game.Click("PackSelectButton");
            Assert.Equal(new[] { "loading-screen", "main-menu" }, StepTo("main-menu"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void APadlockOnTheLevelSelectGoesAwayTheFirstTimeItsOpenedPageIsSeenAndTheOnesBeforeItWithIt()
        {
            StartWith("Level_Select", 0, 85);
            Image[] padlocks = Only<LevelSelectController>().PadlockImages;
            Assert.True(padlocks.All(p => p.gameObject.activeSelf));

            TestGame.Play("click Page3Button");
            Assert.False(padlocks[0].gameObject.activeSelf);
            Assert.True(Shows("Pack3Page/Padlock/PadlockText: 85 / 80"));
            TestGame.Play("wait 2");
            Assert.False(padlocks[1].gameObject.activeSelf);
            Assert.Equal(2, Saved()._seenUnlocksLevelSelect);

            TestGame.Play("click Page2Button", "wait 2", "click Page4Button", "wait 2");
            Assert.True(Shows("Pack4Page/Padlock/PadlockText: 85 / 120"));
            Assert.Equal(0, Logged("unlocking pack 1"));
            Assert.Equal(1, Logged("unlocking pack 2"));

            Host.LoadScene("Level_Select");
            TestGame.Game.Settle();
            padlocks = Only<LevelSelectController>().PadlockImages;
            Assert.Equal(new[] { false, false, true }, padlocks.Select(p => p.gameObject.activeSelf));
            TestGame.Play("click Page3Button", "wait 2");
            Assert.Equal(1, Logged("unlocking pack 2"));
            TestGame.AssertNoErrors();
        }

        private static T Only<T>() where T : Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }
    }
}
