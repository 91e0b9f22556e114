/*
 * Builds the main-menu and level-select scenes in code. Each public builder calls
 * Scenes.AddCommon, makes a canvas, then calls Pages to lay out a horizontally snapping scroll
 * view. Pages returns the page transforms in the same order as the names passed in, and the
 * builders pick pages by that position. A controller is then added on its own object, and the UI
 * elements it needs are stored in its fields, with buttons and sliders wired through Build to
 * controller methods. BuildOptions, BuildPackSelect, Row and Fader each build one part and return
 * the component the caller stores, and in places two controllers are linked both ways.
 */
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DustBunnySweep
{
    /// <summary>
    /// The scenes main-menu and Level_Select as the Unity scene files would hold them: paged menus on
    /// one canvas, the controllers' fields set and their buttons wired with persistent listeners.
    /// </summary>
    public static class MenuScenes
    {
        /// <summary>
        /// Registered by Scenes.RegisterAll as the builder for the main menu scene. menu.LayoutRect
        /// and menu.SocialRect are assigned before the buttons that use them as parents, so their
        /// order relative to those buttons matters.
        /// </summary>
        public static void BuildMainMenu()
        {
            Scenes.AddCommon();

            Canvas canvas = Build.Canvas("Canvas");
            Transform[] pages;
            // The names array fixes page order: index 0 credits, 1 options, 2 home, 3 packs.
            // StartingScreen is given 3 while home sits at index 2; the page buttons in
            // BuildLevelSelect also number pages from 1 by passing i + 1.
            HorizontalScrollSnap snap = Pages(canvas.transform, new[] { "CreditsPage", "OptionsPage", "HomePage", "PacksPage" }, 3, out pages);
            // These four indexes must follow the names array above; reordering the names without
            // changing them hands the wrong page to each section.
            Transform credits = pages[0];
            Transform optionsPage = pages[1];
            Transform home = pages[2];
            Transform packsPage = pages[3];

            MainMenuController menu = Build.Add<MainMenuController>(Build.Object("MainMenu"));
            menu.ScrollingScript = snap;
            menu.canvas = canvas;

            // page 1: credits
            menu.CreditsBannerText = Build.Text("CreditsBannerText", credits, 0f, 440f);
            // Unlike the banner above, this body text is fixed here and is not stored on the
            // controller.
            Build.Text("CreditsText", credits, 0f, 0f, "A game by\nAlex Morgan\nand Sam Rivera");

            // page 3: home
            menu.DustCloud1 = Build.Image("DustCloud1", home, 0f, 0f, Build.Width, Build.Height);
            // Both dust clouds are full-screen images stacked at the page centre. LayoutRect, also
            // full-screen, is made after them and parents the home buttons, so moving LayoutRect
            // moves all of them together.
            menu.DustCloud2 = Build.Image("DustCloud2", home, 0f, 0f, Build.Width, Build.Height);
            menu.LayoutRect = Build.Rect("Layout", home, 0f, 0f, Build.Width, Build.Height);
            // Positions are offsets from the centre of LayoutRect: play at the centre, options 150
            // below it, sign-in near the top-left corner at (-780, 430), legal near the
            // bottom-right at (780, -470).
            Build.Button("PlayButton", menu.LayoutRect, 0f, 0f, menu.PressPlay);
            Build.Button("OptionsButton", menu.LayoutRect, 0f, -150f, menu.PressOptions);
            menu.SignInMenuButton = Build.Button("SignInMenuButton", menu.LayoutRect, -780f, 430f, menu.PressSignIn);
            // Built with an empty label; the Text inside the button is looked up next and stored,
            // so the controller holds the legal button's label rather than the button itself.
            Button legal = Build.Button("LegalButton", menu.LayoutRect, 780f, -470f, menu.PressLegal, "");
            menu.LegalStuffButtonText = legal.GetComponentInChildren<Text>();

            // the social tab starts closed just below the screen, its tab button showing; it opens by its height
            menu.SocialRect = Build.Rect("SocialTab", home, -560f, -640f, 700f, 200f);
            // The tab rect is 200 tall, so its top edge is 100 above its centre; at y 145 the tab
            // button sits 45 above that edge, outside the rect's own area.
            Build.Button("SocialButton", menu.SocialRect, 0f, 145f, menu.PressSocial);
            // A second sign-in button, kept in its own field and wired to the same PressSignIn as
            // the one on LayoutRect.
            menu.SignInSocialButton = Build.Button("SignInSocialButton", menu.SocialRect, -220f, 0f, menu.PressSignIn);
            // The three lower buttons of the tab are 220 apart: x -220, 0 and 220, at the tab's
            // vertical centre.
            Build.Button("FacebookButton", menu.SocialRect, 0f, 0f, menu.PressFacebook);
            Build.Button("TwitterButton", menu.SocialRect, 220f, 0f, menu.PressTwitter);

            // page 2: options
            menu.OptionsController = BuildOptions(optionsPage, menu);

            // page 4: packs
            menu.PackSelectScript = BuildPackSelect(packsPage);

            // the page circles stay on the screen
            menu.PageCircles = new Image[4];
            // Parented to the canvas rather than a page, so they are outside the scrolling
            // container. x = -90 + 60 * i gives -90, -30, 30 and 90, centred on 0; the names count
            // from 1, so index 0 is PageCircle1.
            for (int i = 0; i < 4; i++)
            {
                menu.PageCircles[i] = Build.Image("PageCircle" + (i + 1), canvas.transform, -90f + 60f * i, -510f, 30f, 30f);
            }
        }

        /// <summary>
        /// Builds the options panel inside the given page and returns its controller. It writes to
        /// both controllers: options.MainMenu points back at the menu, and the options banner text
        /// is stored on the menu, not on the options controller.
        /// </summary>
        private static OptionsMenuControllerMainMenu BuildOptions(Transform page, MainMenuController menu)
        {
            RectTransform root = Build.Rect("OptionsMenu", page, 0f, 0f, Build.Width, Build.Height);
            OptionsMenuControllerMainMenu options = Build.Add<OptionsMenuControllerMainMenu>(root.gameObject);
            options.MainMenu = menu;

            menu.OptionsBannerText = Build.Text("OptionsBannerText", root, 0f, 470f);

            // volume
            options.VolumeText = Build.Text("VolumeText", root, -500f, 370f);
            options.musicMuteImage = Build.Image("MusicMuteImage", root, -760f, 280f, 60f, 60f);
            // Build.Slider wires the slider's change handler to SetMusicVolume, and a
            // SoundVolumeSlider is then added on the same object. The mute image sits 280 left of
            // the slider at the same height; the sound row repeats this layout 90 lower.
            options.musicSlider = Build.Slider("MusicSlider", root, -480f, 280f, options.SetMusicVolume);
            Build.Add<SoundVolumeSlider>(options.musicSlider.gameObject);
            options.soundMuteImage = Build.Image("SoundMuteImage", root, -760f, 190f, 60f, 60f);
            options.soundSlider = Build.Slider("SoundSlider", root, -480f, 190f, options.SetSoundVolume);
            Build.Add<SoundVolumeSlider>(options.soundSlider.gameObject);

            // language
            options.LanguageText = Build.Text("LanguageText", root, -500f, 80f);
            // Three language buttons 200 apart, at x -700, -500 and -300, so the middle one lines
            // up with LanguageText at -500.
            Build.Button("EnglishButton", root, -700f, -10f, options.SetLanguageEnglish);
            Build.Button("FrenchButton", root, -500f, -10f, options.SetLanguageFrench);
            Build.Button("SpanishButton", root, -300f, -10f, options.SetLanguageSpanish);

            // skin: two buttons with a switch between them that the toggle button flips
            options.SkinText = Build.Text("SkinText", root, -500f, -130f);
            options.SkinButtonNormal = Build.Button("SkinButtonNormal", root, -700f, -230f, options.ClickSkinButtonNormal);
            options.SkinButtonBunny = Build.Button("SkinButtonBunny", root, -300f, -230f, options.ClickSkinButtonBunny);
            // The padlock is a child of the bunny-skin button, so it sits on that button and moves
            // with it; the normal-skin button gets none.
            options.SkinPadlock = Build.Image("SkinPadlock", options.SkinButtonBunny.transform, 0f, 0f, 60f, 60f);
            options.SpriteSkinButtonNormalOff = Build.Sprite("SkinButtonNormalOff");
            options.SpriteSkinButtonBunnyOff = Build.Sprite("SkinButtonBunnyOff");
            // A plain Slider added to a bare rect, not made with Build.Slider, so no handler is
            // wired to it, and it is made non-interactable. The toggle button below takes the same
            // spot and is the later sibling, which Unity UI draws on top.
            options.SkinSlider = Build.Rect("SkinSlider", root, -500f, -230f, 160f, 40f).gameObject.AddComponent<Slider>();
            options.SkinSlider.interactable = false;
            Build.Button("SkinToggleButton", root, -500f, -230f, options.ClickSkinButtonToggle);

            // wallpapers: two rows of four, each with its padlock
            options.WallpapersText = Build.Text("WallpapersText", root, 450f, 370f);
            options.WallpaperPadlocks = new Image[8];
            // The index picks the grid cell: column i % 4 and row i / 4 with integer division. For
            // i = 5, x = 150 + 200 * 1 = 350 and y = 260 - 150 * 1 = 110, the second button of the
            // lower row. The same i goes to ClickWallpaper, so wallpapers are 0 to 7 there and 1
            // to 8 in the object names.
            for (int i = 0; i < 8; i++)
            {
                Button wallpaper = Build.Button("Wallpaper" + (i + 1) + "Button", root, 150f + 200f * (i % 4), 260f - 150f * (i / 4), options.ClickWallpaper, i);
                // Each padlock is a child of its wallpaper button and is stored at the button's
                // index, so WallpaperPadlocks[i] belongs to the wallpaper that ClickWallpaper
                // receives as i.
                options.WallpaperPadlocks[i] = Build.Image("WallpaperPadlock", wallpaper.transform, 0f, 0f, 60f, 60f);
            }

            // the scrollbar of the options list: it fades in while the list is dragged
            GameObject scrollbar = Build.Rect("OptionsScrollbar", root, 900f, 0f, 20f, 800f).gameObject;
            ScrollbarEventHandler handler = Build.Add<ScrollbarEventHandler>(scrollbar);
            // A fresh UnityEvent is assigned first. OnMenuDragged is then added through the
            // editor-only UnityEventTools as a persistent listener, which is recorded in the event
            // itself instead of being subscribed at run time.
            handler.OnMoved = new UnityEvent();
            UnityEventTools.AddPersistentListener(handler.OnMoved, options.OnMenuDragged);
            // Both faders are children of the 20-wide scrollbar, at its centre: the background
            // fills its full 800 height, and the handle is 160 tall.
            options.ScrollbarBackgroundFader = Fader("ScrollbarBackground", scrollbar.transform, 20f, 800f);
            options.ScrollbarHandleFader = Fader("ScrollbarHandle", scrollbar.transform, 20f, 160f);
            return options;
        }

        /// <summary>
        /// Adds a FadeHelper on a new image. Both scrollbar parts get the same settings: a 0.3 fade
        /// time and StartOn set to false.
        /// </summary>
        private static FadeHelper Fader(string name, Transform parent, float width, float height)
        {
            FadeHelper fader = Build.Add<FadeHelper>(Build.Image(name, parent, 0f, 0f, width, height).gameObject);
            fader.FadeTime = 0.3f;
            fader.StartOn = false;
            return fader;
        }

        /// <summary>
        /// Lays out four pack buttons 400 apart, at x -600, -200, 200 and 600, each with collected
        /// and total texts below it. It then copies the per-pack arrays into the controller's
        /// numbered fields.
        /// </summary>
        private static PackSelectController BuildPackSelect(Transform page)
        {
            RectTransform root = Build.Rect("PackSelect", page, 0f, 0f, Build.Width, Build.Height);
            PackSelectController packs = Build.Add<PackSelectController>(root.gameObject);

            GameObject[] buttons = new GameObject[4];
            Text[] collected = new Text[4];
            Text[] totals = new Text[4];
            Image[] padlocks = new Image[4];
            for (int i = 0; i < 4; i++)
            {
                float x = -600f + 400f * i;
                // The pack index i is passed to PressPackButton, so packs are 0 to 3 there and 1
                // to 4 in the names. The button is then resized to 300 by 400.
                Button button = Build.Button("Pack" + (i + 1) + "Button", root, x, 60f, packs.PressPackButton, i);
                ((RectTransform)button.transform).sizeDelta = new Vector2(300f, 400f);
                buttons[i] = button.gameObject;
                collected[i] = Build.Text("Pack" + (i + 1) + "Collected", root, x, -200f);
                // Every pack's total text starts as the fixed string 72; the collected text gets
                // no string.
                totals[i] = Build.Text("Pack" + (i + 1) + "Total", root, x, -260f, "72");
                // Only packs 2 to 4 get a padlock, placed on the pack button at the same x and y,
                // with its text 60 below the padlock's centre. padlocks[0] stays null and is never
                // stored.
                if (i > 0)
                {
                    padlocks[i] = Build.Image("Pack" + (i + 1) + "Padlock", root, x, 60f, 200f, 200f);
                    Build.Text("Pack" + (i + 1) + "PadlockText", padlocks[i].transform, 0f, -60f);
                }
            }

            // Index i of each array goes to the field numbered i + 1.
            packs.Pack1Button = buttons[0];
            packs.Pack1Collected = collected[0];
            packs.Pack1Total = totals[0];
            packs.Pack2Button = buttons[1];
            packs.Pack2Collected = collected[1];
            packs.Pack2Total = totals[1];
            packs.Pack3Button = buttons[2];
            packs.Pack3Collected = collected[2];
            packs.Pack3Total = totals[2];
            packs.Pack4Button = buttons[3];
            packs.Pack4Collected = collected[3];
            packs.Pack4Total = totals[3];
            packs.Pack2Padlock = padlocks[1];
            packs.Pack3Padlock = padlocks[2];
            packs.Pack4Padlock = padlocks[3];

            // Pack 1 gets only in-progress and complete sprites; packs 2 to 4 also get a locked
            // sprite, matching which packs have a padlock.
            packs.Pack1InProgress = Build.Sprite("Pack1InProgress");
            packs.Pack1Complete = Build.Sprite("Pack1Complete");
            packs.Pack2Locked = Build.Sprite("Pack2Locked");
            packs.Pack2InProgress = Build.Sprite("Pack2InProgress");
            packs.Pack2Complete = Build.Sprite("Pack2Complete");
            packs.Pack3Locked = Build.Sprite("Pack3Locked");
            packs.Pack3InProgress = Build.Sprite("Pack3InProgress");
            packs.Pack3Complete = Build.Sprite("Pack3Complete");
            packs.Pack4Locked = Build.Sprite("Pack4Locked");
            packs.Pack4InProgress = Build.Sprite("Pack4InProgress");
            packs.Pack4Complete = Build.Sprite("Pack4Complete");
            return packs;
        }

        /// <summary>
        /// Registered by Scenes.RegisterAll as the builder for the level-select scene. There are
        /// five pages: four packs and a coming-soon page. StartingScreen is 1, the same value the
        /// first page button below passes to ClickPageButton.
        /// </summary>
        public static void BuildLevelSelect()
        {
            Scenes.AddCommon();

            Canvas canvas = Build.Canvas("Canvas");
            Transform[] pages;
            HorizontalScrollSnap snap = Pages(canvas.transform, new[] { "Pack1Page", "Pack2Page", "Pack3Page", "Pack4Page", "ComingSoonPage" }, 1, out pages);

            LevelSelectController select = Build.Add<LevelSelectController>(Build.Object("LevelSelect"));
            select.ScrollSnapController = snap;
            select.BunnyButtonLocked = Build.Sprite("BunnyButtonLocked");
            select.BunnyButtonUnlocked = Build.Sprite("BunnyButtonUnlocked");
            select.BunnyButton1 = Build.Sprite("BunnyButton1");
            select.BunnyButton2 = Build.Sprite("BunnyButton2");
            select.BunnyButton3 = Build.Sprite("BunnyButton3");
            // These strings are the object names Row gives each row's children. A name changed in
            // Row must be changed here too, or the two no longer match.
            select.RowBackgroundsObjectName = "RowBackgrounds";
            select.BackgroundCompletedName = "BackgroundCompleted";
            select.BackgroundUnlockableName = "BackgroundUnlockable";
            select.BackgroundLockedName = "BackgroundLocked";
            select.UnlockSparkleName = "UnlockSparkle";
            select.BunnyHGroupName = "Bunnies";
            select.BunnyButtonName = "BunnyButton";
            select.BunnyUnlockedEffectName = "UnlockedEffect";
            select.UnlockButtonGroupName = "UnlockButtonGroup";
            select.BackgroundTransitionTime = 1f;

            // pages 1-4: the packs, six rows of four levels; packs 2-4 have a padlock
            GameObject[][] rows = new GameObject[4][];
            // Rows and tops are kept per pack, as 4 arrays of 6. PadlockImages has 3 slots because
            // pack index 0 has no padlock, so the pack at index p is stored at p - 1.
            Image[][] tops = new Image[4][];
            select.PadlockImages = new Image[3];
            for (int pack = 0; pack < 4; pack++)
            {
                rows[pack] = new GameObject[6];
                tops[pack] = new Image[6];
                for (int r = 0; r < 6; r++)
                {
                    rows[pack][r] = Row(pages[pack], r, pack, select, out tops[pack][r]);
                }
                if (pack > 0)
                {
                    // The padlock is made after the six rows, so it is the later sibling on the
                    // page. It is 400 by 400 at the page centre, with its text 120 below.
                    Image padlock = Build.Image("Padlock", pages[pack], 0f, 0f, 400f, 400f);
                    Build.Text("PadlockText", padlock.transform, 0f, -120f);
                    select.PadlockImages[pack - 1] = padlock;
                }
            }
            // Pack indexes 0 to 3 map to the fields numbered 1 to 4.
            select.RowsPack1 = rows[0];
            select.RowsPack2 = rows[1];
            select.RowsPack3 = rows[2];
            select.RowsPack4 = rows[3];
            select.RowUnlockableTopsPack1 = tops[0];
            select.RowUnlockableTopsPack2 = tops[1];
            select.RowUnlockableTopsPack3 = tops[2];
            select.RowUnlockableTopsPack4 = tops[3];

            // page 5: coming soon
            select.TextComingSoon = Build.Text("TextComingSoon", pages[4], 0f, 120f);
            // pages[4] is the fifth name, ComingSoonPage.
            select.TextFollowOnFacebook = Build.Text("TextFollowOnFacebook", pages[4], 0f, 20f);
            Build.Button("FacebookButton", pages[4], 0f, -120f, select.ClickFacebook);

            // on the screen whatever the page: back to the packs, a button and a dot for each page
            Build.Button("PackSelectButton", canvas.transform, -820f, 470f, select.ClickPackSelect);
            // Five page buttons 200 apart near the bottom, at x -400, -200, 0, 200 and 400;
            // ClickPageButton gets i + 1, so pages are numbered 1 to 5 there. Each filled dot sits
            // on its button's exact spot, is made after it, and starts inactive.
            select.FilledDotImages = new Image[5];
            for (int i = 0; i < 5; i++)
            {
                Build.Button("Page" + (i + 1) + "Button", canvas.transform, -400f + 200f * i, -480f, select.ClickPageButton, i + 1);
                select.FilledDotImages[i] = Build.Image("FilledDot" + (i + 1), canvas.transform, -400f + 200f * i, -480f, 40f, 40f);
                select.FilledDotImages[i].gameObject.SetActive(false);
            }

            // the buy popup, shrunk to nothing until it opens
            RectTransform popupRoot = Build.Rect("LevelSelectPopup", canvas.transform, 0f, 0f, Build.Width, Build.Height);
            // The popup and the level-select controller reference each other: LevSelectController
            // here, and select.PopupController at the end of the method.
            LevelSelectPopupController popup = Build.Add<LevelSelectPopupController>(popupRoot.gameObject);
            popup.LevSelectController = select;
            // The close button is stretched to the full screen size. The 600 by 400 panel is made
            // after it, so it is the later sibling and is drawn above it; the close button fills
            // everything around the panel.
            popup.ClosePopupButton = Build.Button("ClosePopupButton", popupRoot, 0f, 0f, popup.EndPopup).gameObject;
            ((RectTransform)popup.ClosePopupButton.transform).sizeDelta = new Vector2(Build.Width, Build.Height);
            RectTransform popupParent = Build.Image("PopupParent", popupRoot, 0f, 0f, 600f, 400f).rectTransform;
            popup.PopupParent = popupParent.gameObject;
            popup.TextNoMoreAds = Build.Text("TextNoMoreAds", popupParent, 0f, 120f);
            popup.TextAndSweetBonuses = Build.Text("TextAndSweetBonuses", popupParent, 0f, 40f);
            // As with the legal button, the buy button gets an empty label, and its Text child is
            // stored for the popup controller.
            popup.BuyButton = Build.Button("BuyButton", popupParent, 0f, -100f, popup.ClickBuy, "");
            popup.TextBuyButton = popup.BuyButton.GetComponentInChildren<Text>();
            select.PopupController = popup;
        }

        /// <summary>
        /// One row of a pack: its backgrounds, the unlockable top, four level buttons (filled in by the
        /// controller), the unlock sparkle and the key button group.
        /// </summary>
        private static GameObject Row(Transform page, int r, int pack, LevelSelectController select, out Image top)
        {
            // Rows are 140 tall on a 150 pitch, which leaves a gap of 10: y = 400 - 150 * r gives
            // 400 for the first row and -350 for the sixth.
            RectTransform row = Build.Rect("Row" + (r + 1), page, 0f, 400f - 150f * r, 1400f, 140f);

            // The three backgrounds fill the row and overlap exactly. Their names match the
            // strings set on the controller in BuildLevelSelect.
            RectTransform backgrounds = Build.Rect("RowBackgrounds", row, 0f, 0f, 1400f, 140f);
            Build.Image("BackgroundCompleted", backgrounds, 0f, 0f, 1400f, 140f);
            Build.Image("BackgroundUnlockable", backgrounds, 0f, 0f, 1400f, 140f);
            Build.Image("BackgroundLocked", backgrounds, 0f, 0f, 1400f, 140f);
            // A 20-tall strip centred 60 above the row centre, so it spans 50 to 70; its upper
            // edge meets the row's top edge at 70.
            top = Build.Image("UnlockableTop", row, 0f, 60f, 1400f, 20f);

            RectTransform bunnies = Build.Rect("Bunnies", row, 0f, 0f, 1100f, 140f);
            // With four levels a row, x = -450 + 300 * b gives -450, -150, 150 and 450 inside the
            // 1100-wide group. Every button gets the same object names, so they differ by
            // position, not by name.
            for (int b = 0; b < GameState.LevelsPerRow; b++)
            {
                Image image = Build.Image("BunnyButton", bunnies, -450f + 300f * b, 0f, 160f, 90f);
                // The Button is fetched, not added, so it must already exist on the image once
                // LevelSelectBunnyButton is on it. Its target graphic is set to the image, so the
                // button's transitions act on that image.
                Build.Add<LevelSelectBunnyButton>(image.gameObject);
                image.GetComponent<Button>().targetGraphic = image;
                Build.Text("LevelNumber", image.transform);
                // The unlocked effect is 20 larger than the 160 by 90 button in each direction, so
                // it frames the button by 10 on every side.
                Build.Image("UnlockedEffect", image.transform, 0f, 0f, 180f, 110f);
            }

            // The sparkle and the unlock group share x 620, right of the bunny group, whose edge
            // is at 550. ClickKeyButton receives the pack index, which is the same value for all
            // six rows of a pack.
            Build.Image("UnlockSparkle", row, 620f, 0f, 100f, 100f);
            RectTransform unlock = Build.Rect("UnlockButtonGroup", row, 620f, 0f, 160f, 90f);
            Build.Button("KeyButton", unlock, 0f, 0f, select.ClickKeyButton, pack);
            return row.gameObject;
        }

        /// <summary>
        /// A paged scroll view filling the screen: "ScrollView" holds the snap, "Pages" (the container,
        /// one screen wide a page) holds the pages side by side, so each snap position shows one page.
        /// </summary>
        private static HorizontalScrollSnap Pages(Transform canvas, string[] names, int startingScreen, out Transform[] pages)
        {
            // count sets both the container width and the snap's screen count, so the two agree
            // for any number of names.
            int count = names.Length;
            RectTransform view = Build.Rect("ScrollView", canvas, 0f, 0f, Build.Width, Build.Height);
            HorizontalScrollSnap snap = Build.Add<HorizontalScrollSnap>(view.gameObject);
            RectTransform container = Build.Rect("Pages", view, 0f, 0f, Build.Width * count, Build.Height);
            snap.ScreensContainer = container;
            snap.Screens = count;
            snap.StartingScreen = startingScreen;
            // ScrollRect is fetched rather than added, so it must already be on the view once
            // HorizontalScrollSnap is.
            ScrollRect scroll = view.GetComponent<ScrollRect>();
            scroll.horizontal = true;
            // Making the container the scroll content is what lets a horizontal drag move all the
            // pages together.
            scroll.content = container;

            pages = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                // Centres page i inside the container. With 4 pages, i = 0 gives -2W + 0.5W =
                // -1.5W and i = 3 gives 1.5W, where W is Build.Width, so the pages sit edge to
                // edge with no gap.
                float x = -Build.Width * count / 2f + Build.Width * (i + 0.5f);
                pages[i] = Build.Rect(names[i], container, x, 0f, Build.Width, Build.Height);
            }
            return snap;
        }
    }
}
