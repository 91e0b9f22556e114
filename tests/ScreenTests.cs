/*
 * Tests screens and overlays that are drawn on the GUI layer, checked through the textures and
 * texts that Host records each frame. These are the demo menu, the end-of-level and end-of-demo
 * screens, the debug drawer, the frame rate display, the beta feedback popup and the language
 * string check. MusicManager's crossfades and pause are also tested, through the AudioSources that
 * Source finds by clip. Helpers build an end-of-level screen, count the frames a sweep takes, or
 * look for a drawn texture.
 */
using System.Collections.Generic;
using System.Linq;
using DustBunnySweep;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The demo menu, the end screens, the debug overlays, music and the remaining public calls.</summary>
    public class ScreenTests
    {
        /// <summary>
        /// True when the texture was among those Host recorded as drawn; used to wait for the debug
        /// arrow.
        /// </summary>
        private static bool Drawn(Texture texture)
        {
            return Host.GuiTextures.Any(t => t.Texture == texture);
        }

        [Fact]
        public void DemoMenuTapFadesOutAndStartsTheGameThroughTheLoadingScreen()
        {
            Globals.SetCurrentLevelIndex(0, 0);
            // Set through reflection so that level 0 of pack 0 is read from the Tests/Play folder.
            typeof(Globals).GetProperty(nameof(Globals.CurrentLevelPackFolder)).SetValue(null, "Tests/Play");
            TestGame.Start("demo-menu");
            Texture background = Object.FindObjectOfType<DemoStartGui>().BackgroundImage;

            List<string> scenes = new List<string> { Host.SceneName };
            // Tracks the highest alpha the background reaches while the scene fades; frames where
            // it is not drawn count as 0 because of DefaultIfEmpty.
            float darkest = 0f;
            // The centre of the 1920 × 1080 screen.
            TestGame.Game.Tap(new Vector2(960f, 540f));
            // Over 240 frames each scene change is added once, in order, so the list shows the
            // path taken.
            for (int frame = 0; frame < 240; frame++)
            {
                Host.Step();
                if (scenes.Last() != Host.SceneName)
                {
                    scenes.Add(Host.SceneName);
                }
                darkest = Mathf.Max(darkest, Host.GuiTextures.Where(t => t.Texture == background).Select(t => t.Color.a).DefaultIfEmpty(0f).Max());
            }

            Assert.Equal(new[] { "demo-menu", "loading-screen", "main" }, scenes);
            // An alpha of 1 means the fade reached full opacity before the scene changed.
            Assert.Equal(1f, darkest);
            Assert.Null(Object.FindObjectOfType<DemoStartGui>());
            Assert.Equal("WWWWWWW|WR.L.IW|WWWWWWW", TestGame.Board());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void DemoMenuPressHeldForSomeFramesStartsTheGameOnce()
        {
            TestGame.Start("demo-menu");
            // Cleared so only the sounds from the press below are counted.
            Host.Sounds.Clear();
            Host.SetMouse(new Vector2(960f, 540f), true);
            Host.Step();
            Host.Step();
            Host.Step();
            Host.SetMouse(new Vector2(960f, 540f), false);
            Host.Wait(4f);

            // The press is held for three frames but gives a single menu button sound, so the game
            // starts only once.
            Assert.Equal(1, Host.Sounds.Count(s => s == AudioManager.Singleton.MenuButton.Sound.name));
            Assert.Equal("main", Host.SceneName);
            Assert.Null(Object.FindObjectOfType<DemoStartGui>());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void DemoMenuBackOrMenuKeyQuits()
        {
            // Each key gets a fresh start; the quit is only requested, so the scene stays the demo
            // menu.
            foreach (string key in new[] { "back", "menu" })
            {
                TestGame.Start("demo-menu");
                TestGame.Play("key " + key);
                Assert.True(Host.QuitRequested, key);
                Assert.Equal("demo-menu", Host.SceneName);
            }
            // Host keeps the flag between tests, so it is cleared here.
            Host.QuitRequested = false;
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void EndOfDemoGoBackToHomeOpensTheDemoMenu()
        {
            TestGame.Start("main-menu");
            // The controller is added by hand to an empty object, so GoBackToHome works without
            // the rest of its scene.
            new GameObject("EndOfDemo").AddComponent<EndOfDemoController>().GoBackToHome();
            TestGame.Play("wait 1");

            Assert.Equal("demo-menu", Host.SceneName);
            Assert.NotNull(Object.FindObjectOfType<DemoStartGui>());
            TestGame.AssertNoErrors();
        }

        /// <summary>
        /// Named 1 × 1 textures let the test tell which background is drawn; TotalDirt is 3, and
        /// one step lets the screen start.
        /// </summary>
        private static EndOfLevelScreen AddEndOfLevelScreen(int dustFound)
        {
            EndOfLevelScreen screen = new GameObject("EndOfLevelScreen").AddComponent<EndOfLevelScreen>();
            screen.WinScreen1 = new Texture2D(1, 1) { name = "WinScreen1" };
            screen.WinScreen2 = new Texture2D(1, 1) { name = "WinScreen2" };
            screen.WinScreen3 = new Texture2D(1, 1) { name = "WinScreen3" };
            screen.FoundDirt = dustFound;
            screen.TotalDirt = 3;
            Host.Step();
            return screen;
        }

        [Fact]
        public void EndOfLevelScreenShowsTheBackgroundForTheDustFound()
        {
            TestGame.Start("main-menu");
            foreach (int dust in new[] { 1, 2, 3 })
            {
                EndOfLevelScreen screen = AddEndOfLevelScreen(dust);
                Host.Step();
                // 1 dust gives WinScreen1, 2 gives WinScreen2, and 3 gives WinScreen3.
                Texture expected = dust == 1 ? screen.WinScreen1 : dust == 2 ? screen.WinScreen2 : screen.WinScreen3;
                GuiTexture drawn = Host.GuiTextures.Single(t => t.Texture.name.StartsWith("WinScreen"));
                Assert.Same(expected, drawn.Texture);
                // The background covers the whole 1920 × 1080 screen.
                Assert.Equal(new Rect(0f, 0f, 1920f, 1080f), drawn.Rect);
                // Destroyed at once, so the next pass's Single sees only one WinScreen texture.
                Object.DestroyImmediate(screen.gameObject);
            }
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void EndOfLevelScreenButtonsSetTheChoiceAndNextIsGoneWhenTheDemoIsOver()
        {
            TestGame.Start("main-menu");
            EndOfLevelScreen screen = AddEndOfLevelScreen(3);
            Assert.Equal(EndOfLevelScreen.Choice.None, screen.CurrentChoice);

            // three square buttons a quarter of the screen's height wide along its bottom edge
            TestGame.Play("point 349 945");
            Assert.Equal(EndOfLevelScreen.Choice.RestartLevel, screen.CurrentChoice);
            TestGame.Play("point 687 945");
            Assert.Equal(EndOfLevelScreen.Choice.UndoMove, screen.CurrentChoice);
            TestGame.Play("point 1024 945");
            Assert.Equal(EndOfLevelScreen.Choice.NextLevel, screen.CurrentChoice);

            // The choice is reset first, so a NextLevel left over from above cannot pass the check
            // below.
            screen.IsDemoOver = true;
            screen.CurrentChoice = EndOfLevelScreen.Choice.None;
            TestGame.Play("point 1024 945");
            Assert.Equal(EndOfLevelScreen.Choice.None, screen.CurrentChoice);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void DebugDrawerLabelsAndBordersEachBlockAndPointsArrowsAtMovingOnes()
        {
            GridManager grid = TestGame.StartTestLevel("Play/sweep");
            DebugDrawer drawer = Object.FindObjectOfType<DebugDrawer>();
            Block broom = grid.GetBlockListCopyAt(5, 1).Single(b => b is ItalyBlock);
            Host.Step();
            // The overlays are off by default, so no cell coordinates are drawn.
            Assert.DoesNotContain("(5, 1)", Host.GuiTexts);

            drawer.ShowVisuals = true;
            drawer.ShowExtraBorders = true;
            Host.Step();
            Assert.Contains("(5, 1)", Host.GuiTexts);
            // IDs are shown as two lowercase hex digits; an ID of 26, for example, shows as "1a".
            Assert.Contains(string.Format("{0:x2}", broom.ID), Host.GuiTexts);
            Assert.Contains(broom.SetId.ToString(), Host.GuiTexts);
            List<Block> blocks = Enumerable.Range(0, grid.GridWidth)
                .SelectMany(x => Enumerable.Range(0, grid.GridHeight).SelectMany(y => grid.GetBlockListCopyAt(x, y))).ToList();
            // Each border is recognised by the first pixel of a drawn Texture2D; every block gets
            // one border in BorderColor, and one more in each colour for the flags it has.
            Color[] borders = Host.GuiTextures.Select(t => t.Texture as Texture2D).Where(t => t != null).Select(t => t.GetPixel(0, 0)).ToArray();
            Assert.Equal(blocks.Count, borders.Count(c => c == drawer.BorderColor));
            Assert.Equal(blocks.Count(b => b.Collides), borders.Count(c => c == drawer.CollidesColor));
            Assert.Equal(blocks.Count(b => b.StopsMagnets), borders.Count(c => c == drawer.StopsMagnetsColor));
            Assert.Equal(blocks.Count(b => b.Pushable), borders.Count(c => c == drawer.PushableColor));

            TestGame.Game.Swipe(5, 1, Direction.West);
            // After the swipe, up to 30 frames are allowed for the moving block's arrow to be
            // drawn.
            for (int frame = 0; frame < 30 && !Drawn(drawer.Arrow); frame++)
            {
                Host.Step();
            }
            Assert.True(Drawn(drawer.Arrow));
            Assert.Equal(2, Host.GuiTexts.Count(t => t == string.Format("{0:x2}", broom.ID)));
            TestGame.AssertNoErrors();
        }

        /// <summary>
        /// Counts frames until no dirt is left, capped at 600 so a sweep that never finishes
        /// returns 600 instead of hanging.
        /// </summary>
        private static int FramesToSweep(float debugTimeScale)
        {
            GridManager grid = TestGame.StartTestLevel("Play/sweep");
            Object.FindObjectOfType<DebugDrawer>().TimeScale = debugTimeScale;
            TestGame.Game.Swipe(5, 1, Direction.West);
            int frames = 0;
            while (grid.NumberOfDirtBlocksLeft > 0 && frames < 600)
            {
                Host.Step();
                frames++;
            }
            return frames;
        }

        [Fact]
        public void DebugDrawerTimeScaleSlowsTheGame()
        {
            int full = FramesToSweep(1f);
            int half = FramesToSweep(0.5f);

            // The drawer's TimeScale is passed on to Time.timeScale, which the second sweep left
            // at 0.5.
            Assert.Equal(0.5f, Time.timeScale);
            // At half speed the sweep takes about twice the frames, give or take 3; if the
            // full-speed sweep takes 40 frames, the half-speed one must take 77 to 83.
            Assert.InRange(half, full * 2 - 3, full * 2 + 3);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void FramesPerSecondDisplayShowsTheFrameRateOnlyWhenOn()
        {
            TestGame.StartTestLevel("Play/sweep");
            FramesPerSecondDisplay fps = Object.FindObjectOfType<FramesPerSecondDisplay>();
            TestGame.Play("wait 1");
            // While DisplayFPS is off, nothing is drawn as text.
            Assert.Empty(Host.GuiTexts);

            fps.DisplayFPS = true;
            TestGame.Play("wait 1");
            // Host steps at a steady rate, which the display shows with two decimals.
            Assert.Equal(new[] { "60.00" }, Host.GuiTexts);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void PopUpBetaFeedbackShowsTheTextBoxWithTheFeedbackButton()
        {
            TestGame.Start("main-menu");
            // Opens the text box with the given text and a feedback button; the play button is
            // hidden until the box is closed.
            GenericTextBoxController.PopUpBetaFeedback("Tell us what you think");
            TestGame.Play("wait 1");

            Assert.True(TestGame.Shows("popup: Tell us what you think"));
            Assert.True(TestGame.Answers("TextBoxImage/FeedbackButton \"Feedback\""));
            Assert.True(TestGame.Answers("TextBoxImage/CloseButton \"Close\""));
            Assert.False(TestGame.Shows("PlayButton"));

            TestGame.Play("click CloseButton");
            Assert.False(TestGame.Shows("FeedbackButton"));
            Assert.True(TestGame.Answers("Layout/PlayButton"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void VerifyAllLanguageStringsReportsOnlyTheKeysALanguageLacks()
        {
            TestGame.Start("main-menu");
            // The shipped languages log no error on the first check.
            DBSLanguage.VerifyAllLanguageStrings();
            TestGame.AssertNoErrors();

            // the shipped languages are complete: take a key out of the loaded French for the check to find
            DBSLanguage.French.ContainsKey(DBSString.ComingSoon.Key);
            // Reads French's private stringDictionary through reflection so a key can be removed
            // and put back.
            var french = (Dictionary<string, string>)typeof(DBSLanguage)
                .GetField("stringDictionary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(DBSLanguage.French);
            string text = french[DBSString.ComingSoon.Key];
            french.Remove(DBSString.ComingSoon.Key);
            // The finally puts the string back even if the check throws, so the loaded French
            // stays whole for later tests.
            try
            {
                DBSLanguage.VerifyAllLanguageStrings();
            }
            finally
            {
                french[DBSString.ComingSoon.Key] = text;
            }
            // Exactly one error is logged, naming the language and the missing key.
            Assert.Equal(new[] { "language french doesn't contain a definition for ComingSoon" },
                TestGame.LogSinceStart.Where(e => e.IsError).Select(e => e.Message));
        }

        private static AudioSource Source(AudioClip clip)
        {
            // MusicManager holds several AudioSources; this picks one playing the clip if there is
            // one, and First throws if no source holds the clip.
            return MusicManager.Singleton.GetComponents<AudioSource>().Where(s => s.clip == clip).OrderByDescending(s => s.isPlaying).First();
        }

        [Fact]
        public void MusicCrossfadesFromTheMenuToTheLevelAndBackFollowingTheMusicVolume()
        {
            TestGame.Start("main-menu");
            MusicManager music = MusicManager.Singleton;
            SoundAndVolume menu = music.MenuMusic;
            SoundAndVolume level = music.LevelMusic;
            Assert.True(Source(menu.Sound).isPlaying);

            TestGame.StartTestLevel("Play/sweep");
            Host.Wait(1f);
            Assert.True(Source(level.Sound).isPlaying);
            Assert.False(Source(menu.Sound).isPlaying);
            try
            {
                // The music slider at 0.5 scales the level track to half its own volume, compared
                // to three decimals.
                TestGame.Play("click PauseButton", "click OptionsButton", "slider MusicSlider 0.5");
                Assert.Equal(level.Volume * 0.5f, Source(level.Sound).volume, 3);

                TestGame.Play("click OptionsBackButton");
                TestGame.Game.Click("MenuButton");
                // Allows up to 600 frames to reach the level select through the loading screen.
                for (int frame = 0; frame < 600 && Host.SceneName != "Level_Select"; frame++)
                {
                    Host.Step();
                }
                // Half a second in, both tracks play and the menu track is mid-fade: with a menu
                // volume of 1 the target is 0.5, so it must be between 0.1 and 0.4.
                Host.Wait(0.5f);
                Assert.True(Source(level.Sound).isPlaying && Source(menu.Sound).isPlaying);
                Assert.InRange(Source(menu.Sound).volume, 0.1f, menu.Volume * 0.5f - 0.1f);
                // One more second ends the fade: the level track is stopped and the menu track is
                // at half its volume.
                Host.Wait(1f);
                Assert.False(Source(level.Sound).isPlaying);
                Assert.True(Source(menu.Sound).isPlaying);
                Assert.Equal(menu.Volume * 0.5f, Source(menu.Sound).volume, 3);
            }
            finally
            {
                // MusicManager outlives the scene, so the slider's 0.5 is reset even if an assert
                // fails.
                music.GlobalVolumeMultiplier = 1f;
            }
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void MusicChangedAgainWhileTheLastChangeFadesKeepsTheNewTrackPlaying()
        {
            TestGame.Start("main-menu");
            MusicManager music = MusicManager.Singleton;
            Host.Wait(1f);

            // The second change comes before the first fade has finished; at the end the newer
            // track must be playing at full volume and the level track stopped.
            music.PlayMusic(music.LevelMusic);
            Host.Wait(0.5f);
            music.PlayMusic(music.MenuMusic);
            Host.Wait(1.5f);
            Assert.True(Source(music.MenuMusic.Sound).isPlaying);
            Assert.Equal(music.MenuMusic.Volume, Source(music.MenuMusic.Sound).volume, 3);
            Assert.False(Source(music.LevelMusic.Sound).isPlaying);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void PauseMusicAndUnpauseMusicPauseAndResumeTheMusic()
        {
            TestGame.Start("main-menu");
            MusicManager music = MusicManager.Singleton;
            Host.Wait(1f);

            // Pausing stops the menu track from playing, and unpausing plays it again.
            music.PauseMusic();
            Host.Wait(0.5f);
            Assert.False(Source(music.MenuMusic.Sound).isPlaying);
            music.UnpauseMusic();
            Host.Wait(0.5f);
            Assert.True(Source(music.MenuMusic.Sound).isPlaying);
            TestGame.AssertNoErrors();
        }
    }
}
