/*
 * Tests the patron pack purchase from each place that offers it: the IAPManager directly, the
 * finish screen's key, the level select's key and the options skin button.
 * StoreInventory.TestAnswerPaid chooses whether a purchase is answered as paid or as failed.
 * BeatPackTwoLevelFour and StartWithDemoBeaten build the state first, either by winning the demo's
 * last level or by forcing saved progress and reloading. Tests then check the popups, the scene,
 * the current level index, the analytics events and the log. Every test but the skin test ends
 * with AssertNoErrors, because the skin test expects exactly one logged error.
 */
using System.Linq;
using GameAnalyticsSDK;
using Soomla.Store;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The patron pack purchase, the free demo's limit and the gates it keeps.</summary>
    public class PurchaseTests
    {
        /// <summary>
        /// The key on the second row of the second pack's page; clicking it in the level select
        /// opens the PurchasePopup.
        /// </summary>
        private const string PackTwoKey = "Pack2Page/Row2/UnlockButtonGroup/KeyButton";

        /// <summary>
        /// Starts tests/Levels/Purchases/four as the second pack's fourth level (pack 1, level 3, where the
        /// free demo ends) and beats it; returns the finish screen.
        /// </summary>
        private static FinishLevelScreenController BeatPackTwoLevelFour(bool paid = false)
        {
            // Pack 1 and level 3 are 0-based, so this is the fourth level of the second pack.
            TestGame.StartTestLevel("Purchases/four", 1, 3);
            // False makes the store answer a purchase as failed; the failure-popup tests rely on
            // this default.
            StoreInventory.TestAnswerPaid = paid;
            // One westward swipe at (5, 1) beats this test level, and the three-second wait lets
            // the finish screen appear before it is looked up.
            TestGame.Play("swipe 5 1 W", "wait 3");
            // Returns null if no finish screen was created.
            return Object.FindObjectOfType<FinishLevelScreenController>();
        }

        /// <summary>Starts a scene with the first pack swept clean and the second pack's first four levels beaten.</summary>
        private static void StartWithDemoBeaten(string scene, Skin skin = Skin.NORMAL)
        {
            TestGame.Start(scene);
            GameState state = GameState.Singleton;
            state.SetSkinState(skin);
            // 24 levels at three bunnies each give 72 from the first pack; the loop below adds 4 ×
            // 3 = 12, for the 84 the locked-rows test mentions.
            for (int level = 0; level < 24; level++)
            {
                state._DebugForceSetLevelProgress(0, level, 3);
            }
            for (int level = 0; level < 4; level++)
            {
                state._DebugForceSetLevelProgress(1, level, 3);
            }
            // Marks the skin unlock and two wallpaper unlocks as already seen before the reload.
            state._seenUnlockSkin = true;
            state._seenUnlocksWallpapers = 2;
            // Reloading starts the scene's controllers again, so they read the forced progress
            // rather than what they saw at the first start.
            TestGame.Reload(scene);
        }

        [Fact]
        public void IapManagerInitialisesOwnsNothingAndCallsBackOnlyOnAPaidPurchase()
        {
            TestGame.Start("main-menu");
            // This log line shows the store was set up when the main menu started, before any
            // purchase is asked for.
            Assert.Contains(TestGame.LogSinceStart, e => e.Message == "soomla looks to be initialized from main menu options controller");
            Assert.False(IAPManager.Singleton.DoWeOwnPatronPack());

            int calls = 0;
            // TestAnswerPaid has not been set, so this first purchase fails and the callback must
            // not run.
            IAPManager.Singleton.BuyPatronPack(() => calls++);
            TestGame.Play("wait 1");
            Assert.Equal(0, calls);
            Assert.True(TestGame.Shows("popup: " + LocalizationManager.GetString(DBSString.ErrorPurchaseFailed)));
            // The failure popup is closed so the final "popup:" check only sees what the paid
            // purchase leaves.
            TestGame.Play("click CloseButton");

            // From here the store answers as paid, so the same call now reaches the callback.
            StoreInventory.TestAnswerPaid = true;
            IAPManager.Singleton.BuyPatronPack(() => calls++);
            TestGame.Play("wait 1");
            // One, not two: the failed purchase never called back, and the paid one called back
            // once.
            Assert.Equal(1, calls);
            Assert.True(IAPManager.Singleton.DoWeOwnPatronPack());
            Assert.False(TestGame.Shows("popup:"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void FinishScreenAfterTheDemosLastLevelOffersTheKeyWhichOpensThePurchasePopup()
        {
            // Not paid, so the finish screen offers the key instead of the play button.
            BeatPackTwoLevelFour();
            Assert.True(TestGame.Answers("FinishLevelScreen/KeyButton"));
            Assert.False(TestGame.Shows("FinishLevelScreen/PlayButton"));

            TestGame.Play("click KeyButton");
            Assert.True(TestGame.Answers("PurchaseButton \"Buy\""));
            TestGame.Play("click PurchaseButton");

            Assert.True(TestGame.Shows("popup: The purchase failed. Please try again."));
            // A failed purchase neither moves on to the next level nor sets a choice on the finish
            // screen.
            Assert.Equal(3, Globals.CurrentLevelIndex);
            Assert.Equal(FinishLevelScreenController.Choice.None, Object.FindObjectOfType<FinishLevelScreenController>().CurrentChoice);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void FinishScreensOwnBuyGoesOnToTheNextLevelOnlyWhenPaid()
        {
            // its buy button sits in the unlock row, which nothing opens any more: asked from the test
            FinishLevelScreenController finish = BeatPackTwoLevelFour();
            // Each BuyClicked waits a second for the store's answer before the result is checked.
            finish.BuyClicked();
            TestGame.Play("wait 1");
            Assert.True(TestGame.Shows("popup: The purchase failed. Please try again."));
            Assert.Equal(FinishLevelScreenController.Choice.None, finish.CurrentChoice);
            TestGame.Play("click CloseButton");

            StoreInventory.TestAnswerPaid = true;
            finish.BuyClicked();
            TestGame.Play("wait 1");
            // Index 4 is the level after the demo's last one, and the board check shows that this
            // level was really loaded.
            Assert.Equal(4, Globals.CurrentLevelIndex);
            Assert.Equal("WWWWWWWW|WR.L..IW|WWWWWWWW", TestGame.Board());
            Assert.Contains(GameAnalytics.Events, e => e.Id == "Menu:LevelEndPatron:Success");
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void PaidPurchaseFromTheKeyClosesThePopupGoesOnAndThenPlayIsOffered()
        {
            // Paid from the start, so the first purchase through the key goes through.
            BeatPackTwoLevelFour(paid: true);
            TestGame.Play("click KeyButton", "click PurchaseButton");

            Assert.Null(Object.FindObjectOfType<PurchasePopup>());
            // The popup turns the Android buttons off while it is open; they come back on once it
            // closes.
            Assert.True(Utilities.AndroidButtonsEnabled);
            Assert.Equal(4, Globals.CurrentLevelIndex);
            Assert.True(TestGame.Answers("Canvas/PauseButton"));

            // Replaying the same level with the pack now owned shows Play rather than the key, so
            // the demo limit only applies while nothing is owned.
            Globals.SetCurrentLevelIndex(1, 3);
            TestGame.Reload(Globals.Scenes.MainGame);
            TestGame.Play("swipe 5 1 W", "wait 3");
            Assert.Equal(3, Globals.CurrentLevelIndex);
            Assert.True(TestGame.Answers("FinishLevelScreen/PlayButton"));
            Assert.False(TestGame.Shows("FinishLevelScreen/KeyButton"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void PurchasePopupSpeaksTheChosenLanguageAndHoldsTheOtherButtonsUntilClosed()
        {
            // Set before the start so the level select opens on the second pack's page, where
            // PackTwoKey lives.
            Globals.SetCurrentPackIndex(1);
            StartWithDemoBeaten("Level_Select");
            // The language is set and saved before the popup opens, so the popup's texts must come
            // out in French.
            GameState.Singleton.SetLanguage(DBSLanguage.French);
            GameState.Singleton.Save();

            TestGame.Play("click " + PackTwoKey);
            PurchasePopup popup = Object.FindObjectOfType<PurchasePopup>();
            Assert.Equal(DBSLanguage.French.GetString(DBSString.PurchasePopupLevels), popup.BulletPointLevels.text);
            Assert.Equal(DBSLanguage.French.GetString(DBSString.PurchasePopupBuyButton), popup.BuyButtonText.text);
            // Comparing against English too makes sure the French check cannot pass just because
            // both strings are the same.
            Assert.NotEqual(DBSLanguage.English.GetString(DBSString.PurchasePopupLevels), popup.BulletPointLevels.text);
            // While the popup is open, the buttons behind it do not answer and the Android buttons
            // are off.
            Assert.False(TestGame.Answers("Canvas/PackSelectButton"));
            Assert.False(Utilities.AndroidButtonsEnabled);

            // The first back key only closes the popup and keeps the level select; the second
            // back, with no popup open, goes to the main menu.
            TestGame.Play("key back");
            Assert.Null(Object.FindObjectOfType<PurchasePopup>());
            Assert.Equal("Level_Select", Host.SceneName);
            Assert.True(TestGame.Answers("Canvas/PackSelectButton"));

            // The popup's own close button has the same effect as back, and leaves the key
            // clickable again.
            TestGame.Play("click " + PackTwoKey, "click PurchaseCloseButton");
            Assert.Null(Object.FindObjectOfType<PurchasePopup>());
            Assert.True(TestGame.Answers(PackTwoKey));
            TestGame.Play("key back");
            Assert.Equal("main-menu", Host.SceneName);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void BuyingFromTheLevelSelectKeyReloadsItWithTheSecondPacksRowsOpen()
        {
            Globals.SetCurrentPackIndex(1);
            StartWithDemoBeaten("Level_Select");
            StoreInventory.TestAnswerPaid = true;

            // Key, buy, then a wait for the store's answer and the level select's reload.
            TestGame.Play("click " + PackTwoKey, "click PurchaseButton", "wait 1");

            Assert.Equal("Level_Select", Host.SceneName);
            // The reloaded level select stays on the second pack's page.
            Assert.Equal(2, Object.FindObjectOfType<HorizontalScrollSnap>().CurrentPage);
            Assert.False(TestGame.Shows("KeyButton"));
            // With the pack owned, the second pack's fifth level, which the demo kept off, now
            // answers a click.
            Assert.True(TestGame.Answers("Pack2Page/Row2/Bunnies/BunnyButton[1] \"5\""));
            Assert.Contains(TestGame.LogSinceStart, e => e.Message.Contains("purchase of com.examplegame.dustbunnysweep.patronpack succeeded"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void FreeDemoRowsStayLockedWhileNothingIsOwned()
        {
            Globals.SetCurrentPackIndex(1);
            StartWithDemoBeaten("Level_Select");

            // 84 bunnies open the second and third packs, but the demo ends at the second pack's fourth level
            Assert.True(TestGame.Answers("Pack2Page/Row1/Bunnies/BunnyButton[4] \"4\""));
            // The fifth level is off even though 84 bunnies are enough, because the pack is not
            // owned.
            Assert.True(TestGame.Shows("Pack2Page/Row2/Bunnies/BunnyButton[1] \"5\" (off)"));
            TestGame.Play("click Page3Button");
            // The third pack's page is open by bunny count, but its first level is off and its key
            // is offered instead.
            Assert.True(TestGame.Shows("Pack3Page/Row1/Bunnies/BunnyButton[1] \"1\" (off)"));
            Assert.True(TestGame.Answers("Pack3Page/Row1/UnlockButtonGroup/KeyButton"));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void BunnySkinStaysLockedWhileNothingIsOwned()
        {
            // the first pack swept clean earns the skin; the patron pack is not owned
            StartWithDemoBeaten("main-menu", Skin.BUNNY);
            // The skin is forced to BUNNY before the reload but reads back as NORMAL, and exactly
            // one error is logged for it, which is why this test ends without AssertNoErrors.
            Assert.Equal(Skin.NORMAL, GameState.Singleton.GetSkinState());
            Assert.Equal(new[] { "bunny skin initialized on but we don't own patron pack" },
                TestGame.LogSinceStart.Where(e => e.IsError).Select(e => e.Message));

            // Without the pack, the bunny skin button opens the purchase popup instead of choosing
            // the skin.
            TestGame.Play("click OptionsButton", "click SkinButtonBunny");
            Assert.NotNull(Object.FindObjectOfType<PurchasePopup>());
            TestGame.Play("click PurchaseButton");
            Assert.Equal(Skin.NORMAL, GameState.Singleton.GetSkinState());

            StoreInventory.TestAnswerPaid = true;
            // Closes the failure popup and the purchase popup, then opens the popup again and buys
            // it paid, which sets the skin.
            TestGame.Play("click CloseButton", "click PurchaseCloseButton", "click SkinButtonBunny", "click PurchaseButton");
            Assert.Equal(Skin.BUNNY, GameState.Singleton.GetSkinState());
        }
    }
}
