/*
 * Drives the main menu scene through TestGame commands: page swipes, the legal popup, the social
 * tab and sign-in, the volume sliders, language, skin and wallpaper unlocks, and the options
 * scrollbar fade. Page reads the scroll snap's current page; going by what the tests assert there,
 * page 1 is credits, 2 options, 3 home and 4 the pack select. RestartWithPack writes progress
 * straight into GameState.Singleton and reloads the scene, so the menu starts again on that
 * progress. Some tests reset the shared state they change before ending, such as
 * Host.QuitRequested and the two volume multipliers.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The main menu, the legal text, the social tab and the options.</summary>
    public class MenuTests
    {
        /// <summary>
        /// The scroll snap is looked up on every read, so Page follows whichever one the current
        /// scene holds, including after a reload.
        /// </summary>
        private static int Page { get { return Object.FindObjectOfType<HorizontalScrollSnap>().CurrentPage; } }

        /// <summary>Sets every level of a pack to that many bunnies and opens the main menu again.</summary>
        private static void RestartWithPack(int pack, int bunnies, bool seenUnlocks = true)
        {
            GameState state = GameState.Singleton;
            // Every level from 0 to LevelsPerPack - 1 gets the same bunny count; for example,
            // RestartWithPack(0, 1) leaves each level of the first pack at one bunny, which the
            // wallpaper test reads as finished but not swept.
            for (int level = 0; level < GameState.LevelsPerPack; level++)
            {
                state._DebugForceSetLevelProgress(pack, level, bunnies);
            }
            // With seenUnlocks true, the skin notice and the wallpaper notices count as already
            // seen, so no unlock popup covers the menu after the reload.
            if (seenUnlocks)
            {
                state._seenUnlockSkin = true;
                state._seenUnlocksWallpapers = 8;
            }
            // The reload starts the menu again with the new progress; the notices and padlocks
            // that the callers check are only expected to reflect it after that.
            TestGame.Reload("main-menu");
        }

        [Fact]
        public void SwipesMoveOnePageTheirWayWithThePageCirclesAndTheCreditsUnlockTheirAchievement()
        {
            TestGame.Start("main-menu");
            // The menu opens on the home page, number 3, with its Play button answering input.
            Assert.Equal(3, Page);
            Assert.True(TestGame.Answers("HomePage/Layout/PlayButton"));

            // a fast swipe moves one page however far it goes; a slow nudge falls back to the nearest page
            TestGame.Play("drag 2500");
            Assert.Equal(2, Page);
            Assert.True(TestGame.Shows("OptionsPage/OptionsMenu/OptionsBannerText: Options"));
            TestGame.Play("drag 20");
            Assert.Equal(2, Page);
            // The credits achievement is still locked while the options page shows, so it comes
            // from reaching page 1 and not from swiping.
            Assert.False(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.LookAtCredits));

            TestGame.Play("drag 800");
            Assert.Equal(1, Page);
            Assert.True(TestGame.Shows("CreditsPage/CreditsBannerText: Credits"));
            Assert.True(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.LookAtCredits));
            // On page 1 only the first of the four page circles is lit; circle i stands for page
            // i.
            Assert.Equal(new[] { true, false, false, false }, Enumerable.Range(1, 4).Select(i => TestGame.Find<Image>("PageCircle" + i).enabled));

            // the first page is the end
            TestGame.Play("drag 800");
            Assert.Equal(1, Page);
            TestGame.Play("drag -800", "drag -800", "drag -800");
            Assert.Equal(4, Page);
            Assert.Equal(new[] { false, false, false, true }, Enumerable.Range(1, 4).Select(i => TestGame.Find<Image>("PageCircle" + i).enabled));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void PlayGoesToThePacksOptionsAndTheMenuKeyToTheOptionsAndBackQuits()
        {
            TestGame.Start("main-menu");
            // Play jumps straight to page 4, where Pack1Button answers input.
            TestGame.Play("click PlayButton");
            Assert.Equal(4, Page);
            Assert.True(TestGame.Answers("PackSelect/Pack1Button"));

            // From page 4, one drag back to the home page and the options button land on page 2;
            // the menu key then leads to page 2 from home as well, without asking to quit.
            TestGame.Play("drag 800", "click OptionsButton");
            Assert.Equal(2, Page);
            TestGame.Play("drag -800", "key menu");
            Assert.Equal(2, Page);
            Assert.False(Host.QuitRequested);

            // Back on the home page asks the host to quit; the flag is cleared afterwards so the
            // next test starts with it false.
            TestGame.Play("key back");
            Assert.True(Host.QuitRequested);
            Host.QuitRequested = false;
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheDustCloudsCrossfadeEveryFiveSeconds()
        {
            TestGame.Start("main-menu");
            Image cloud1 = TestGame.Find<Image>("DustCloud1");
            Image cloud2 = TestGame.Find<Image>("DustCloud2");
            // Twenty samples a quarter second apart cover five seconds, and at each sample the two
            // alphas add up to 1 within three decimals, so one cloud fades in exactly as the other
            // fades out.
            float[] alphas = new float[20];
            for (int i = 0; i < alphas.Length; i++)
            {
                Host.Wait(0.25f);
                alphas[i] = cloud1.color.a;
                Assert.Equal(1f, cloud1.color.a + cloud2.color.a, 3);
            }
            // Within those five seconds cloud 1 reaches both ends of its fade, near 0 and near 1.
            Assert.InRange(alphas.Min(), 0f, 0.05f);
            Assert.InRange(alphas.Max(), 0.95f, 1f);
            // Five seconds later cloud 1's alpha is back to its last sampled value within two
            // decimals, so the fade repeats at that spacing.
            Host.Wait(5f);
            Assert.Equal(alphas[alphas.Length - 1], cloud1.color.a, 2);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheLegalTextShowsTheWarningHoldsTheKeysAndItsCloseGivesTheButtonsBack()
        {
            TestGame.Start("main-menu");
            TestGame.Play("click LegalButton");
            // The expected popup text shows the box's line break as " / ", as the other popup
            // checks in these tests do.
            Assert.True(TestGame.Shows("popup: FBI Anti-Piracy Warning: Unauthorized / copying is punishable"));
            Assert.True(TestGame.Find<Image>("FBIWarningImage").enabled);
            Assert.True(TestGame.Answers("TextBoxImage/CloseButton \"Close\""));
            // While the popup is open, the Play button and the social button stop answering input.
            Assert.False(TestGame.Answers("Layout/PlayButton"));
            Assert.False(TestGame.Answers("SocialTab/SocialButton"));

            // the phone's keys reach only the text box: back closes it, neither quits nor opens the options
            TestGame.Play("key menu", "key back");
            Assert.False(Host.QuitRequested);
            Assert.Equal(3, Page);
            Assert.False(TestGame.Shows("popup:"));

            TestGame.Play("click LegalButton", "click CloseButton");
            Assert.False(TestGame.Shows("popup:"));
            Assert.True(TestGame.Answers("Layout/PlayButton"));
            // Once the popup is closed, the menu key works again and opens the options page.
            TestGame.Play("key menu");
            Assert.Equal(2, Page);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheSocialTabOpensAndClosesItsLinksOpenTheirPagesAndItClosesWhenThePageIsLeft()
        {
            TestGame.Start("main-menu");
            Assert.False(TestGame.Shows("FacebookButton"));
            TestGame.Play("click SocialButton");
            Assert.True(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.OpenSocial));
            Assert.True(TestGame.Answers("SocialTab/FacebookButton"));
            Assert.True(TestGame.Answers("SocialTab/TwitterButton"));
            Assert.True(TestGame.Answers("SocialTab/SignInSocialButton"));

            // Counting the URLs first lets the check compare only the addresses opened by these
            // two clicks, not any earlier entries in Host.OpenedUrls.
            int opened = Host.OpenedUrls.Count;
            TestGame.Play("click FacebookButton", "click TwitterButton");
            Assert.Equal(new[] { "https://www.facebook.com/ExampleGamePage", "https://twitter.com/ExampleGamePage" }, Host.OpenedUrls.Skip(opened));

            // A second click on the social button closes the tab again.
            TestGame.Play("click SocialButton");
            Assert.False(TestGame.Shows("FacebookButton"));
            // Reopening the tab and then leaving the home page and coming back also closes it,
            // while the social button still answers input.
            TestGame.Play("click SocialButton", "drag 800", "drag -800");
            Assert.Equal(3, Page);
            Assert.False(TestGame.Shows("FacebookButton"));
            Assert.True(TestGame.Answers("SocialTab/SocialButton"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void SignInSignsInThenShowsTheAchievementsAndARefusedSignInSaysSo()
        {
            TestGame.Start("main-menu");
            // the player is signed out (a refused sign-in leaves nobody signed in)
            Social.RefuseSignIn = true;
            Social.localUser.Authenticate(success => { });
            TestGame.Play("click SignInMenuButton");
            Assert.True(TestGame.Shows("popup: " + LocalizationManager.GetString(DBSString.ErrorGameCenterSignInFail)));
            TestGame.Play("click CloseButton");

            Social.RefuseSignIn = false;
            // With refusal lifted, the social tab's sign-in button signs in without opening the
            // achievements UI; only the menu sign-in button, pressed once the player is signed in,
            // logs that the achievements UI opened.
            TestGame.Play("click SocialButton", "click SignInSocialButton");
            Assert.True(Social.localUser.authenticated);
            Assert.False(TestGame.Shows("popup:"));
            Assert.DoesNotContain(TestGame.LogSinceStart, e => e.Message.StartsWith("Social: achievements UI"));

            TestGame.Play("click SignInMenuButton");
            Assert.Contains(TestGame.LogSinceStart, e => e.Message.StartsWith("Social: achievements UI"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ANewStartSignsThePlayerInSoOpeningTheSocialTabReportsItsAchievement()
        {
            // The player is signed out before the scene starts, so the authenticated check below
            // can only pass if starting the menu signs the player in.
            Social.RefuseSignIn = true;
            Social.localUser.Authenticate(success => { });
            // The report table is emptied so the 100.0 read afterwards can only come from this
            // run's social click.
            Social.ReportedAchievements.Clear();
            TestGame.Start("main-menu");
            Assert.True(Social.localUser.authenticated);
            TestGame.Play("click SocialButton");
            Assert.Equal(100.0, Social.ReportedAchievements[DBSAchievement.OpenSocial.ID]);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheVolumeSlidersSetTheVolumesAtOnceShowMuteAtZeroAndAreSavedWhenTheOptionsAreLeft()
        {
            TestGame.Start("main-menu");
            // The finally block puts both multipliers back to 1 even when an assertion fails, so
            // later tests do not start muted.
            try
            {
                // Setting the music slider to 0 changes the multiplier and the playing music
                // source's volume at once, and lights only the music mute image.
                TestGame.Play("click OptionsButton", "slider MusicSlider 0");
                Assert.Equal(0f, MusicManager.Singleton.GlobalVolumeMultiplier);
                Assert.Equal(0f, MusicManager.Singleton.GetComponents<AudioSource>().First(s => s.isPlaying).volume);
                Assert.True(TestGame.Find<Image>("MusicMuteImage").enabled);
                Assert.False(TestGame.Find<Image>("SoundMuteImage").enabled);

                // Sounds is cleared so the check sees only what the sound slider plays, which is
                // the menu button's sound.
                Host.Sounds.Clear();
                TestGame.Play("slider SoundSlider 0.5");
                Assert.Equal(0.5f, AudioManager.Singleton.GlobalVolumeMultiplier);
                Assert.Contains(AudioManager.Singleton.MenuButton.Sound.name, Host.Sounds);
                TestGame.Play("slider MusicSlider 0.25");
                Assert.False(TestGame.Find<Image>("MusicMuteImage").enabled);

                // Leaving the options page is what saves; the saved game then holds 0.25 for music
                // and 0.5 for sound.
                TestGame.Play("drag -800");
                Assert.Equal(0.25f, TestGame.Saved().MusicVolume);
                Assert.Equal(0.5f, TestGame.Saved().SoundVolume);
            }
            finally
            {
                MusicManager.Singleton.GlobalVolumeMultiplier = 1f;
                AudioManager.Singleton.GlobalVolumeMultiplier = 1f;
            }
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ALanguageButtonChangesEveryShownTextAndIsSaved()
        {
            TestGame.Start("main-menu");
            TestGame.Play("click OptionsButton", "click SpanishButton");
            DBSLanguage spanish = DBSLanguage.Spanish;
            // The saved language is the lowercase name "spanish".
            Assert.Equal("spanish", TestGame.Saved()._language);
            // Zip pairs each options text name with the string key it should show, and the name is
            // passed as the assertion message so a failure says which text is wrong.
            foreach (var text in new[] { "OptionsBannerText", "VolumeText", "LanguageText", "SkinText", "WallpapersText" }.Zip(new[]
                { DBSString.MainMenuOptionsTitle, DBSString.OptionsVolume, DBSString.OptionsLanguage, DBSString.OptionsSkin, DBSString.OptionsWallpapers }))
            {
                Assert.True(TestGame.Shows("OptionsMenu/" + text.First + ": " + spanish.GetString(text.Second)), text.First);
            }
            // The credits page and the home page's legal button change language too, not only the
            // options page.
            TestGame.Play("drag 800");
            Assert.True(TestGame.Shows("CreditsBannerText: " + spanish.GetString(DBSString.MainMenuCreditsTitle)));
            TestGame.Play("drag -800", "drag -800");
            Assert.True(TestGame.Answers("LegalButton \"" + spanish.GetString(DBSString.MainMenuLegalStuffButton) + "\""));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheBunnySkinNeedsAPerfectPackAndWithThePatronPackTheSkinButtonsSwitchAndAreKept()
        {
            TestGame.Start("main-menu");
            // Without a perfect pack, the bunny skin button only shows its requirement popup and
            // the skin stays normal.
            TestGame.Play("click OptionsButton", "click SkinButtonBunny");
            Assert.True(TestGame.Shows("popup: " + LocalizationManager.GetString(DBSString.SkinRequirement)));
            TestGame.Play("click CloseButton");
            Assert.Equal(Skin.NORMAL, GameState.Singleton.GetSkinState());

            StoreInventory.TestAnswerPaid = true;
            IAPManager.Singleton.BuyPatronPack(() => { });
            // Once the patron pack is bought, the first pack is given three bunnies in every level
            // before the menu reloads.
            RestartWithPack(0, 3);
            OptionsMenuControllerMainMenu options = Object.FindObjectOfType<OptionsMenuControllerMainMenu>();
            Assert.False(options.SkinPadlock.enabled);
            // With that progress, the skin padlock is off and of the eight wallpaper padlocks only
            // those at indexes 0 and 4 are open.
            Assert.Equal(new[] { false, true, true, true, false, true, true, true }, options.WallpaperPadlocks.Select(p => p.enabled));

            TestGame.Play("key menu", "click SkinButtonBunny");
            Assert.False(TestGame.Shows("popup:"));
            Assert.Equal(Skin.BUNNY, GameState.Singleton.GetSkinState());
            // The chosen bunny skin shows as slider value 1, and the normal button switches to its
            // off sprite.
            Assert.Equal(1f, options.SkinSlider.value);
            Assert.Same(options.SpriteSkinButtonNormalOff, options.SkinButtonNormal.image.sprite);
            Assert.Equal(Skin.BUNNY, TestGame.Saved().GetSkinState());

            // The toggle switches the skin both ways, and each switch is saved at once.
            TestGame.Play("click SkinToggleButton");
            Assert.Equal(Skin.NORMAL, TestGame.Saved().GetSkinState());
            Assert.Same(options.SpriteSkinButtonBunnyOff, options.SkinButtonBunny.image.sprite);
            TestGame.Play("click SkinToggleButton");
            Assert.Equal(Skin.BUNNY, TestGame.Saved().GetSkinState());

            // started again with the bunny skin chosen, it stays on
            TestGame.Reload("main-menu");
            options = Object.FindObjectOfType<OptionsMenuControllerMainMenu>();
            Assert.Equal(Skin.BUNNY, GameState.Singleton.GetSkinState());
            Assert.Equal(1f, options.SkinSlider.value);
            Assert.NotSame(options.SpriteSkinButtonBunnyOff, options.SkinButtonBunny.image.sprite);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ALockedWallpaperShowsItsRequirementAndAnUnlockedOnesContinueOpensItsAddress()
        {
            TestGame.Start("main-menu");
            // One bunny per level of the first pack leaves wallpaper 2 locked behind pack 2 and
            // wallpaper 5 locked behind sweeping pack 1, while wallpaper 1 is open.
            RestartWithPack(0, 1);
            TestGame.Play("key menu", "click Wallpaper2Button");
            Assert.True(TestGame.Shows("popup: Finish every level of pack 2 to unlock this wallpaper."));
            TestGame.Play("click CloseButton", "click Wallpaper5Button");
            Assert.True(TestGame.Shows("popup: Sweep every bunny in pack 1 to unlock this wallpaper."));
            // A locked wallpaper's popup offers no Continue button.
            Assert.False(TestGame.Shows("ContinueButton"));
            TestGame.Play("click CloseButton");

            int opened = Host.OpenedUrls.Count;
            TestGame.Play("click Wallpaper1Button");
            Assert.True(TestGame.Shows("popup: " + LocalizationManager.GetString(DBSString.WallpaperInstructions)));
            Assert.True(TestGame.Answers("TextBoxImage/ContinueButton \"Continue\""));
            // Opening the instructions alone opens no address; only Continue does, and it also
            // closes the popup.
            Assert.Equal(opened, Host.OpenedUrls.Count);
            TestGame.Play("click ContinueButton");
            Assert.Equal(new[] { "http://imgur.com/download/GSVj82H" }, Host.OpenedUrls.Skip(opened));
            Assert.False(TestGame.Shows("popup:"));
            Assert.True(TestGame.Answers("OptionsMenu/Wallpaper1Button"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheOptionsScrollbarFadesInWhileDraggedAndOutASecondAfterTheLastMove()
        {
            TestGame.Start("main-menu");
            Image background = TestGame.Find<Image>("ScrollbarBackground");
            Image handle = TestGame.Find<Image>("ScrollbarHandle");
            // The scrollbar starts hidden, with an alpha of 0.
            Assert.Equal(0f, background.color.a);

            // Moving it shows both parts at full alpha. A second move 0.4 seconds later restarts
            // the timer, so the handle is still fully shown 0.7 seconds after the first move, and
            // both parts are hidden 1.3 seconds after the last one.
            TestGame.Play("click OptionsButton", "slider OptionsScrollbar 0.5");
            Assert.Equal(1f, background.color.a);
            Assert.Equal(1f, handle.color.a);
            Host.Wait(0.4f);
            TestGame.Play("slider OptionsScrollbar 0.2");
            Host.Wait(0.3f);
            Assert.Equal(1f, handle.color.a);
            TestGame.Play("wait 1");
            Assert.Equal(0f, background.color.a);
            Assert.Equal(0f, handle.color.a);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TheSkinAndWallpaperUnlockNoticesShowOnceOneAfterTheOther()
        {
            TestGame.Start("main-menu");
            // With seenUnlocks false, a perfect first pack brings the skin notice first and, once
            // that is closed, the notice for two wallpapers.
            RestartWithPack(0, 3, seenUnlocks: false);
            Assert.True(TestGame.Shows("popup: " + LocalizationManager.GetString(DBSString.SkinUnlockNotification)));
            TestGame.Play("click CloseButton");
            Assert.True(TestGame.Shows("popup: New wallpapers unlocked: 2 / Find them in Options."));
            TestGame.Play("click CloseButton");
            Assert.False(TestGame.Shows("popup:"));

            // Once closed, both notices count as seen, and a reload shows neither of them.
            TestGame.Reload("main-menu");
            Assert.False(TestGame.Shows("popup:"));

            // a newly finished pack, not swept clean, brings the wallpaper notice alone
            RestartWithPack(1, 1, seenUnlocks: false);
            Assert.True(TestGame.Shows("popup: New wallpapers unlocked: 1 / Find them in Options."));
            TestGame.AssertNoErrors();
        }
    }
}
