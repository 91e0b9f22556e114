/*
 * Tests the pack select and level select, their padlocks, the loading screen's bar, the pause and
 * options menus and the save file. StartWith forces bunnies into the save and reloads the scene.
 * Play runs player commands and fails on any reply saying that a target is missing, does not
 * answer or is ambiguous. StepTo steps until a scene arrives and returns the path taken, Logged
 * counts log messages, and TestGame.Saved reads the save back as a new start would.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DustBunnySweep;
using GameAnalyticsSDK;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Pack select, level select, the loading screen, the pause menu and saved progress.</summary>
    public class SelectTests
    {
        /// <summary>Starts a scene at a pack (0-based) with bunnies swept three a level from the first level on, then those given.</summary>
        private static void StartWith(string scene, int pack, int bunnies, params int[] then)
        {
            Globals.SetCurrentPackIndex(pack);
            TestGame.Start(scene);
            GameState state = GameState.Singleton;
            // Bunnies are split three per level with the remainder last, then the extra levels are
            // added: 79 bunnies make (79 + 2) / 3 = 27 levels, 26 with 3 and the last with 79 − 78
            // = 1; 0 bunnies leaves only the extra levels.
            List<int> levels = Enumerable.Range(0, (bunnies + 2) / 3).Select(l => Mathf.Min(3, bunnies - 3 * l)).Concat(then).ToList();
            for (int level = 0; level < levels.Count; level++)
            {
                // A running level index is split into pack and level; with 24 levels per pack, as
                // the 72 and 7 counts below show, 79 bunnies fill pack 0 with 72 and the first
                // three levels of pack 1 with 3, 3 and 1.
                state._DebugForceSetLevelProgress(level / GameState.LevelsPerPack, level % GameState.LevelsPerPack, levels[level]);
            }
            state._seenUnlockSkin = true;
            state._seenUnlocksWallpapers = 2;
            TestGame.Reload(scene);
        }

        /// <summary>The object whose path from its root ends with the given path.</summary>
        private static GameObject Named(string path)
        {
            // Single throws if no object or more than one object matches, so the paths given must
            // be unique.
            return Host.SceneObjects.Single(go => ScreenPrint.Path(go).EndsWith(path));
        }

        /// <summary>Runs the player's commands, each of which must find what it asks for.</summary>
        private static void Play(params string[] commands)
        {
            foreach (string command in commands)
            {
                string reply = TestGame.Play(command);
                // The command is put in front of the reply, so a failure shows which step could
                // not find its target.
                Assert.False(reply.StartsWith("nothing named") || reply.Contains("does not answer") || reply.Contains("ambiguous"), command + ": " + reply);
            }
        }

        private static int Logged(string message)
        {
            return TestGame.LogSinceStart.Count(e => e.Message == message);
        }

        /// <summary>Runs frames until the scene is the given one; returns the scenes gone through, the first included.</summary>
        private static List<string> StepTo(string scene)
        {
            List<string> scenes = new List<string> { Host.SceneName };
            // Capped at 300 frames; the half-second wait afterwards lets the scene that arrived
            // start before the asserts.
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
            // 42 bunnies are past the 40 that opens the second pack.
            StartWith("main-menu", 0, 42);
            Play("click PlayButton");
            // Clicked without Play, so StepTo can follow the scene change from the loading screen
            // on.
            TestGame.Game.Click("Pack2Button");

            Assert.Equal(new[] { "loading-screen", "Level_Select" }, StepTo("Level_Select"));
            // Index 1 is the second pack.
            Assert.Equal(1, Globals.CurrentLevelPackIndex);
            Assert.True(TestGame.Shows("page: 2"));
            Assert.True(TestGame.Answers("Pack2Page/Row1/Bunnies/BunnyButton[1] \"1\""));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void PacksOpenAtFortyBunniesAPackNumberAndTheirPadlockGoesAwayOnce()
        {
            // 79 bunnies are one short of the 80 that opens the third pack.
            StartWith("main-menu", 0, 79);
            PackSelectController packs = TestGame.Find<PackSelectController>();
            Play("click PlayButton", "wait 2");
            Assert.True(TestGame.Shows("Pack1Collected: 72"));
            Assert.Same(packs.Pack1Complete, packs.Pack1Button.GetComponent<Image>().sprite);
            Assert.True(TestGame.Shows("Pack2Collected: 7"));
            Assert.Same(packs.Pack2InProgress, packs.Pack2Button.GetComponent<Image>().sprite);
            Assert.True(TestGame.Answers("PackSelect/Pack2Button"));
            Assert.False(packs.Pack2Padlock.gameObject.activeSelf);
            Assert.True(TestGame.Shows("Pack3PadlockText: 79 / 80"));
            Assert.True(TestGame.Shows("Pack4PadlockText: 79 / 120"));
            Assert.False(TestGame.Shows("Pack3Button"));
            Assert.Same(packs.Pack3Locked, packs.Pack3Button.GetComponent<Image>().sprite);
            // The log counts 0-based pack indexes, so "unlocking pack 1" is the second pack, whose
            // padlock was just removed.
            Assert.Equal(1, Logged("unlocking pack 1"));

            // Raises the third level of the second pack from 1 to 2, which brings the total from
            // 79 to 80.
            GameState.Singleton.SetProgressForLevel(1, 2, 2);
            Host.LoadScene("main-menu");
            packs = TestGame.Find<PackSelectController>();
            TestGame.Game.Settle();
            Play("click PlayButton");
            Assert.True(TestGame.Shows("Pack3PadlockText: 80 / 80"));
            Play("wait 2");
            Assert.False(packs.Pack3Padlock.gameObject.activeSelf);
            Assert.True(TestGame.Answers("PackSelect/Pack3Button"));
            // The second pack's padlock is not announced again, and the third pack's is announced
            // once.
            Assert.Equal(1, Logged("unlocking pack 1"));
            Assert.Equal(1, Logged("unlocking pack 2"));
            // The save records the two padlocks already removed from the main menu.
            Assert.Equal(2, TestGame.Saved()._seenUnlocksMainMenu);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void APlayableLevelsButtonLoadsItThroughTheLoadingScreen()
        {
            // Three bunnies complete the first level, so the second one is playable.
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
            // The first four levels get 3, 1, 0 and 2 bunnies; a level at 0 shows as open like the
            // next level, and the sixth level is locked.
            StartWith("Level_Select", 0, 0, 3, 1, 0, 2);

            string[] expected = { "BunnyButton3", "BunnyButton1", "BunnyButtonUnlocked", "BunnyButton2", "BunnyButtonUnlocked", "BunnyButtonLocked" };
            for (int level = 0; level < expected.Length; level++)
            {
                // Four buttons per row: level index 5 is Row2, BunnyButton[2].
                string button = string.Format("Pack1Page/Row{0}/Bunnies/BunnyButton[{1}]", level / 4 + 1, level % 4 + 1);
                Assert.Equal(expected[level], Named(button).GetComponent<Image>().sprite.name);
                Assert.Equal(expected[level] == "BunnyButtonUnlocked", Named(button + "/UnlockedEffect").activeSelf);
                // Every button except a locked one answers a click.
                Assert.Equal(expected[level] != "BunnyButtonLocked", TestGame.Answers(button + " \"" + (level + 1) + "\""));
            }

            Play("click Page2Button");
            // Six bunnies do not open the second pack, so its levels stay off.
            Assert.True(TestGame.Shows("Pack2Page/Row1/Bunnies/BunnyButton[1] \"1\" (off)"));
            Assert.Equal("BunnyButtonLocked", Named("Pack2Page/Row1/Bunnies/BunnyButton[1]").GetComponent<Image>().sprite.name);
            TestGame.AssertNoErrors();
        }

        private static int[] Dots()
        {
            // Returns which of the five filled dots are on, numbered from 1.
            return Enumerable.Range(1, 5).Where(page => Named("Canvas/FilledDot" + page).activeSelf).ToArray();
        }

        [Fact]
        public void PageButtonsAndDragsTurnThePagesWithTheirDotsUpToComingSoonWhichLinksToFacebook()
        {
            StartWith("Level_Select", 0, 0);
            Assert.Equal(new[] { 1 }, Dots());

            Play("click Page3Button");
            Assert.True(TestGame.Shows("page: 3"));
            Assert.Equal(new[] { 3 }, Dots());
            // A drag of −800 turns one page forward, a drag of 20 is too short to turn one, and on
            // the last page a further drag stays put.
            Play("drag -800");
            Assert.True(TestGame.Shows("page: 4"));
            Assert.True(TestGame.Shows("Pack4Page/Padlock/PadlockText: 0 / 120"));
            Play("drag 20");
            Assert.True(TestGame.Shows("page: 4"));
            Play("drag -800");
            Assert.True(TestGame.Shows("page: 5"));
            Assert.Equal(new[] { 5 }, Dots());
            // The screen print shows the text's line breaks as " / ".
            Assert.True(TestGame.Shows("TextFollowOnFacebook: " + LocalizationManager.GetString(DBSString.FollowFacebook).Replace("\n", " / ")));
            Play("drag -800");
            Assert.True(TestGame.Shows("page: 5"));

            // The Facebook button opens a link and logs an analytics event.
            Play("click FacebookButton");
            Assert.Equal("https://www.facebook.com/ExampleGamePage", Host.OpenedUrls.Last());
            Assert.Contains(GameAnalytics.Events, e => e.Id == "Menu:LevSelFacebook:Clicked");
            Play("drag 800");
            Assert.True(TestGame.Shows("page: 4"));
            Assert.Equal(new[] { 4 }, Dots());

            TestGame.Game.Click("PackSelectButton");
            Assert.Equal(new[] { "loading-screen", "main-menu" }, StepTo("main-menu"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void APadlockOnTheLevelSelectGoesAwayTheFirstTimeItsOpenedPageIsSeenAndTheOnesBeforeItWithIt()
        {
            // 85 bunnies open the second and third packs (40 and 80) but not the fourth (120); all
            // three padlocks start on.
            StartWith("Level_Select", 0, 85);
            Image[] padlocks = TestGame.Find<LevelSelectController>().PadlockImages;
            Assert.True(padlocks.All(p => p.gameObject.activeSelf));

            Play("click Page3Button");
            // Moving to page 3 removes the second page's padlock with it right away; the third
            // page's own padlock goes after the wait.
            Assert.False(padlocks[0].gameObject.activeSelf);
            Assert.True(TestGame.Shows("Pack3Page/Padlock/PadlockText: 85 / 80"));
            Play("wait 2");
            Assert.False(padlocks[1].gameObject.activeSelf);
            Assert.Equal(2, TestGame.Saved()._seenUnlocksLevelSelect);

            Play("click Page2Button", "wait 2", "click Page4Button", "wait 2");
            Assert.True(TestGame.Shows("Pack4Page/Padlock/PadlockText: 85 / 120"));
            // Passing page 2 on the way removes its padlock without logging an unlock for it.
            Assert.Equal(0, Logged("unlocking pack 1"));
            Assert.Equal(1, Logged("unlocking pack 2"));

            TestGame.Reload("Level_Select");
            padlocks = TestGame.Find<LevelSelectController>().PadlockImages;
            // After a reload the two padlocks already seen stay off, and the fourth pack's padlock
            // stays on.
            Assert.Equal(new[] { false, false, true }, padlocks.Select(p => p.gameObject.activeSelf));
            Play("click Page3Button", "wait 2");
            // Seeing page 3 again after the reload logs no second unlock.
            Assert.Equal(1, Logged("unlocking pack 2"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheLevelSelectsBuyPopupOpensAtItsKeyClosesAndBuysOnlyWhenPaid()
        {
            // nothing in the game opens this popup any more: asked from the test
            StartWith("Level_Select", 2, 0);
            LevelSelectPopupController popup = TestGame.Find<LevelSelectPopupController>();
            GameObject key = Named("Pack3Page/Row1/UnlockButtonGroup/KeyButton");
            Assert.False(TestGame.Shows("BuyButton"));

            // The popup opens for pack index 2 at the key's position.
            popup.StartPopup(key, 2);
            Play("wait 1");
            Assert.True(TestGame.Answers("PopupParent/BuyButton \"" + LocalizationManager.GetString(DBSString.LevelFinishBuy) + "\""));
            Assert.True(TestGame.Shows("PopupParent/TextNoMoreAds: " + LocalizationManager.GetString(DBSString.LevelFinishNoMoreAds)));
            Assert.Equal(key.transform.position, popup.PopupParent.transform.position);
            Play("click ClosePopupButton", "wait 1");
            Assert.False(TestGame.Shows("BuyButton"));

            popup.StartPopup(key, 2);
            Play("wait 1", "click BuyButton", "wait 1");
            Assert.True(TestGame.Shows("popup: " + LocalizationManager.GetString(DBSString.ErrorPurchaseFailed)));
            Assert.Contains(GameAnalytics.Events, e => e.Id == "Menu:LevSelBuyPatron:Clicked");
            Play("click CloseButton", "wait 1");
            Assert.Equal("Level_Select", Host.SceneName);
            Assert.True(TestGame.Answers("PopupParent/BuyButton"));
            // Turning away from the page and back closes the popup.
            Play("click Page2Button", "click Page3Button");
            Assert.False(TestGame.Shows("BuyButton"));

            popup.StartPopup(key, 2);
            Play("wait 1");

            StoreInventory.TestAnswerPaid = true;
            TestGame.Game.Click("BuyButton");
            // A paid purchase reloads the level select through the loading screen on the same
            // pack's page.
            Assert.Equal(new[] { "loading-screen", "Level_Select" }, StepTo("Level_Select"));
            Assert.Contains(GameAnalytics.Events, e => e.Id == "Menu:LevSelBuyPatron:Success");
            Assert.Equal(2, Globals.CurrentLevelPackIndex);
            Assert.True(TestGame.Shows("page: 3"));
            Assert.False(TestGame.Shows("KeyButton"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheLoadingScreensBarFillsThenTheAskedSceneOpens()
        {
            StartWith("main-menu", 0, 0);
            Play("click PlayButton");
            TestGame.Game.Click("Pack1Button");
            Assert.Equal("loading-screen", Host.SceneName);
            // The bar's anchorMax.x is its right edge, which the loop below records each frame.
            RectTransform bar = TestGame.Find<RectTransform>("LoadingBar");
            Host.Step();
            Assert.True(TestGame.Shows("LoadingText: " + LocalizationManager.GetString(DBSString.Loading)));

            // the bar's right edge, from the left of its place (0) to its right (1)
            List<float> filled = new List<float>();
            while (Host.SceneName == "loading-screen" && filled.Count < 120)
            {
                filled.Add(bar.anchorMax.x);
                Host.Step();
            }
            Assert.Equal("Level_Select", Host.SceneName);
            // Filling takes 29 to 32 frames before the level select opens.
            Assert.InRange(filled.Count, 29, 32);
            Assert.InRange(filled.First(), 0f, 0.05f);
            Assert.InRange(filled.Last(), 0.9f, 1f);
            // Equal to its sorted copy, so the bar never shrinks.
            Assert.Equal(filled.OrderBy(x => x), filled);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ThePauseButtonFreezesTheBoardUntilResumeAndMenuGoesToTheLevelSelect()
        {
            TestGame.StartTestLevel("Play/dust_row");
            string start = TestGame.Board();
            Play("click PauseButton");
            Assert.True(TestGame.Answers("PausePanel/ResumeButton \"Resume\""));
            Assert.True(TestGame.Find<Animator>("PausePanel").GetBool("Active"));
            // The swipeable block is turned off while paused, so the swipe below leaves the board
            // as it was.
            Assert.False(TestGame.Find<ItalyBlock>().enabled);

            Play("swipe 7 1 W", "wait 1");
            Assert.Equal(start, TestGame.Board());
            Play("click ResumeButton", "wait 1");
            Assert.False(TestGame.Shows("ResumeButton"));
            Play("swipe 7 1 W");
            Assert.Equal("WWWWWWWWW|WLLLI...W|WWWWWWWWW", TestGame.Board());

            Play("click PauseButton");
            TestGame.Game.Click("MenuButton");
            // The menu button leaves the level through the loading screen to the first pack's
            // level select.
            Assert.Equal(new[] { "main", "loading-screen", "Level_Select" }, StepTo("Level_Select"));
            Assert.True(TestGame.Shows("page: 1"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ThePhonesBackAndMenuKeysResumeFromThePauseMenuAndTheMenuKeyOpensIt()
        {
            TestGame.StartTestLevel("Play/dust_row");
            foreach (string key in new[] { "back", "menu" })
            {
                // The menu key opens the pause menu; then back or menu each close it again.
                Play("key menu");
                Assert.True(TestGame.Answers("PausePanel/ResumeButton"), key);
                Play("key " + key, "wait 1");
                Assert.False(TestGame.Shows("ResumeButton"), key);
            }
            TestGame.AssertNoErrors();
        }

        /// <summary>The managers holding the volumes outlive the scenes: back to full.</summary>
        private static void RestoreVolumes()
        {
            MusicManager.Singleton.GlobalVolumeMultiplier = 1f;
            AudioManager.Singleton.GlobalVolumeMultiplier = 1f;
        }

        [Fact]
        public void PauseOptionsSetSoundAndLanguageThenBackReturnsToThePauseMenuAndMenuResumes()
        {
            TestGame.StartTestLevel("Play/sweep");
            try
            {
                Play("click PauseButton", "click OptionsButton", "wait 1");
                // The Animator's Active flags show the options panel replacing the pause panel.
                Assert.False(TestGame.Find<Animator>("PausePanel").GetBool("Active"));
                Assert.True(TestGame.Find<Animator>("OptionsPanel").GetBool("Active"));
                Play("slider SoundSlider 0", "click FrenchButton");
                // Sound at 0 sets the multiplier to 0 and shows the mute image; the French button
                // changes the language text at once.
                Assert.Equal(0f, AudioManager.Singleton.GlobalVolumeMultiplier);
                Assert.True(TestGame.Find<Image>("SoundMuteImage").enabled);
                Assert.True(TestGame.Shows("LanguageText: " + DBSLanguage.French.GetString(DBSString.OptionsLanguage)));

                Play("click OptionsBackButton", "wait 1");
                Assert.True(TestGame.Answers("PausePanel/ResumeButton"));
                Assert.False(TestGame.Shows("OptionsBackButton"));
                // The back key in the options returns to the pause menu, like the back button
                // does.
                Play("click OptionsButton", "wait 1", "key back", "wait 1");
                Assert.True(TestGame.Answers("PausePanel/ResumeButton"));

                // The menu key in the options resumes the game and closes both panels.
                Play("click OptionsButton", "wait 1", "key menu", "wait 1");
                Assert.False(TestGame.Shows("ResumeButton"));
                Assert.False(TestGame.Shows("OptionsBackButton"));
            }
            finally
            {
                // Runs even if an assert fails, so later tests do not inherit muted sound.
                RestoreVolumes();
            }
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ASaveCutOffWhileItWasWrittenIsReadByANewStartAsNoSave()
        {
            TestGame.Start("main-menu");
            string path = Path.Combine(Application.persistentDataPath, "data.xml");
            // Cutting the file to its first 200 characters leaves it incomplete; this needs the
            // written save to be at least that long, or Substring throws.
            File.WriteAllText(path, File.ReadAllText(path).Substring(0, 200));

            // The cut file is read as no save: defaults, no dust and no error logged.
            GameState saved = TestGame.Saved();
            Assert.Equal(1f, saved.MusicVolume);
            Assert.Equal(0, saved.GetDustProgressForLevel(0, 0));
            saved.MusicVolume = 0.3f;
            // Saving again replaces the cut file with a complete one that reads back.
            saved.Save();
            Assert.Equal(0.3f, TestGame.Saved().MusicVolume);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void SettingsAndProgressMadeInTheGameAreReadBackByANewStart()
        {
            TestGame.StartTestLevel("Play/sweep");
            try
            {
                // Changes the music, sound and language, then sweeps the level and waits two
                // seconds before the save is read back.
                Play("click PauseButton", "click OptionsButton", "slider MusicSlider 0.3", "slider SoundSlider 0.6", "click SpanishButton",
                    "click OptionsBackButton", "click ResumeButton", "swipe 5 1 W", "wait 2");
            }
            finally
            {
                RestoreVolumes();
            }

            GameState saved = TestGame.Saved();
            Assert.Equal(0.3f, saved.MusicVolume);
            Assert.Equal(0.6f, saved.SoundVolume);
            // The language is saved as the name its ToString gives.
            Assert.Equal(DBSLanguage.Spanish.ToString(), saved._language);
            Assert.Equal(3, saved.GetDustProgressForLevel(0, 0));
            TestGame.AssertNoErrors();
        }
    }
}
