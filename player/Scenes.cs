/*
 * Builds every block, tutorial and popup prefab and every scene in code, and registers them with
 * Host. RegisterAll runs once: it sets the screen size, calls BuildPrefabs, then registers a
 * builder delegate for each scene name. BuildPrefabs fills the static fields blockPrefabs,
 * teleportCloud, outsideWall and themes. BuildMain reads those fields, so the prefabs must exist
 * before it runs, and the order inside RegisterAll provides that. Every scene builder, including
 * the two menu ones, starts with AddCommon, and blocks are made through Block<T>, which gives each
 * prefab its sprite, sorting layer and level character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DustBunnySweep
{
    /// <summary>
    /// The scenes and prefabs, built as the Unity scene and prefab files would hold them: objects,
    /// components, field values and button wiring. The menus are in MenuScenes.cs.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Scene name for the demo start screen; the other scene names come from Globals.Scenes.
        /// </summary>
        public const string DemoMenu = "demo-menu";

        /// <summary>
        /// Filled by BuildPrefabs and read by BuildMain. A non-null blockPrefabs also tells
        /// RegisterAll that building has already happened.
        /// </summary>
        private static Block[] blockPrefabs;
        private static GameObject teleportCloud;
        private static GameObject outsideWall;
        private static Dictionary<string, LevelTheme> themes;

        /// <summary>
        /// A second call returns at once because blockPrefabs is set. Host gets the screen size
        /// before any prefab is built.
        /// </summary>
        public static void RegisterAll()
        {
            if (blockPrefabs != null)
            {
                return;
            }
            Host.SetScreenSize(Build.Width, Build.Height);
            BuildPrefabs();
            // The builder methods are passed as delegates, each paired with its scene name, and
            // are not called here.
            Host.RegisterScene(Globals.Scenes.MainMenu, MenuScenes.BuildMainMenu);
            Host.RegisterScene(Globals.Scenes.LevelSelect, MenuScenes.BuildLevelSelect);
            Host.RegisterScene(Globals.Scenes.MainGame, BuildMain);
            Host.RegisterScene(Globals.Scenes.Loading, BuildLoadingScreen);
            Host.RegisterScene(DemoMenu, BuildDemoMenu);
        }

        /// <summary>What every scene holds: the camera and the managers (the first of each stays across scenes).</summary>
        public static void AddCommon()
        {
            // With Unity's default forward direction along +z, the camera at z -10 faces toward
            // the origin.
            Camera camera = Build.Add<Camera>(Build.Object("Main Camera", null, Globals.Tags.MainCamera));
            camera.transform.position = new Vector3(0f, 0f, -10f);

            // The music manager gets two AudioSource components before MusicManager is added. The
            // music and audio managers get tags from Globals.Tags; the achievement manager gets
            // none.
            GameObject music = Build.Object("MusicManager", null, Globals.Tags.MusicManager);
            music.AddComponent<AudioSource>();
            music.AddComponent<AudioSource>();
            Build.Art(music.AddComponent<MusicManager>());

            Build.Art(Build.Object("AudioManager", null, Globals.Tags.AudioManager).AddComponent<AudioManager>());
            Build.Art(Build.Object("AchievementManager").AddComponent<AchievementManager>());
        }

        // -- Prefabs ----------------------------------------------------------

        private static GameObject Prefab(string name, string tag = null, string sortingLayer = null)
        {
            // Host.Prefab receives a factory that builds the object. The sprite is loaded by the
            // same name as the object, so each prefab name made here is also a sprite name. The
            // sorting layer is left unchanged when none is given.
            return Host.Prefab(() =>
            {
                GameObject go = Build.Object(name, null, tag);
                SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
                renderer.sprite = Build.Sprite(name);
                if (sortingLayer != null)
                {
                    renderer.sortingLayerName = sortingLayer;
                }
                return go;
            });
        }

        /// <summary>
        /// Creates a controller named after the object that starts in defaultState; for example,
        /// Broom gives BroomController. The optional callback adds transitions to it, and then the
        /// Animator is added with that controller.
        /// </summary>
        private static Animator Animate(GameObject go, string defaultState, System.Action<RuntimeAnimatorController> transitions = null)
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController { name = go.name + "Controller", DefaultState = defaultState };
            if (transitions != null)
            {
                transitions(controller);
            }
            return Build.Add<Animator>(go, a => a.runtimeAnimatorController = controller);
        }

        /// <summary>
        /// Every block is a sprite prefab plus component T, with LevelChar as its character in
        /// level text. The characters used below are all different, and T/t, M/m and S/s differ
        /// only in case. Setup runs last, after LevelChar is set.
        /// </summary>
        private static T Block<T>(string name, string levelChar, string tag, string sortingLayer, System.Action<T> setup = null) where T : Block
        {
            T block = Build.Art(Prefab(name, tag, sortingLayer).AddComponent<T>());
            block.LevelChar = levelChar;
            if (setup != null)
            {
                setup(block);
            }
            return block;
        }

        /// <summary>
        /// Two sorting layer names shared by the blocks below.
        /// </summary>
        private const string Floor = "Floor Objects";
        private const string Solid = "Solid Objects";

        private static void BuildPrefabs()
        {
            // One sparkle prefab on the GUI layer, shared by every block set up through Movable.
            GameObject sparkle = Prefab("FallSparkle", Globals.Tags.FallSparkle, "GUI");
            Animate(sparkle, "Sparkle");

            // The chained assignment sets both Collides and StopsMagnets to true.
            Block wall = Block<Block>("Wall", "W", Globals.Tags.WallBlock, Solid, b => b.Collides = b.StopsMagnets = true);
            Block decoration = Block<Block>("Decoration", "/", Globals.Tags.DecorationBlock, Floor);
            Block rug = Block<Block>("Rug", "R", Globals.Tags.RugBlock, Floor);

            // The broom is movable and its animator starts in FacingSouth. Its skin mapper pairs
            // the Broom sprite that Prefab loaded with the BunnyBroom sprite.
            ItalyBlock broom = Block<ItalyBlock>("Broom", "I", Globals.Tags.Broom, Solid, b => Movable(b, sparkle));
            Animate(broom.gameObject, "FacingSouth");
            Build.Add<BroomSkinMapper>(broom.gameObject, m => m.SkinDictionary = new[]
            {
                new SpritePair { Key = broom.GetComponent<SpriteRenderer>().sprite, Value = Build.Sprite("BunnyBroom") },
            });

            // Dust is movable and, unlike the broom, pushable, with SingleSlide set as well.
            LintBlock dust = Block<LintBlock>("Dust", "L", Globals.Tags.LintBlock, Solid, b =>
            {
                Movable(b, sparkle);
                b.Pushable = true;
                b.SingleSlide = true;
            });

            // The Pit method is passed as the setup, which gives the pit its four corner prefabs.
            // Breakable has no tag and a health of 1.
            DeathBlock pit = Block<DeathBlock>("Pit", "P", Globals.Tags.DeathBlock, Floor, Pit);
            BreakableBlock breakable = Block<BreakableBlock>("Breakable", "B", null, Solid, b =>
            {
                b.Collides = b.StopsMagnets = true;
                b.Health = 1;
            });

            // One ObstacleData prefab serves both obstacle blocks; they differ only in sprite,
            // tag, character and IsVertical.
            GameObject obstacleData = Host.Prefab(() => Build.Object("ObstacleData"));
            Build.Art(obstacleData.AddComponent<ObstacleData>());
            ObstacleBlock vertical = Block<ObstacleBlock>("ObstacleVertical", "V", Globals.Tags.ObstacleBlockVertical, Solid, b => Obstacle(b, obstacleData, true));
            ObstacleBlock horizontal = Block<ObstacleBlock>("ObstacleHorizontal", "H", Globals.Tags.ObstacleBlockHorizontal, Solid, b => Obstacle(b, obstacleData, false));

            // The raised toggle wall collides and is on the Solid layer; the lowered one is on the
            // Floor layer and has no collision flags.
            ToggleWallBlock toggleUp = Block<ToggleWallBlock>("ToggleWallUp", "T", Globals.Tags.ToggleWall, Solid, b => b.Collides = b.StopsMagnets = true);
            ToggleWallBlock toggleDown = Block<ToggleWallBlock>("ToggleWallDown", "t", Globals.Tags.ToggleWall, Floor);
            // The loop runs after both exist because each needs the other's object. Both get the
            // same references, up as the on prefab and down as the off one, and the same animator:
            // a Collides bool picks ToggleUp or ToggleDown, and each state is paired with an event
            // name that switches the layer.
            foreach (ToggleWallBlock toggle in new[] { toggleUp, toggleDown })
            {
                toggle.ToggleOnPrefab = toggleUp.gameObject;
                toggle.ToggleOffPrefab = toggleDown.gameObject;
                toggle.UpAnimationState = "ToggleUp";
                toggle.DownAnimationState = "ToggleDown";
                Animate(toggle.gameObject, "ToggleDown", c =>
                {
                    c.AddBool("Collides", true, "ToggleUp");
                    c.AddBool("Collides", false, "ToggleDown");
                    c.AddEvent("ToggleUp", "SwitchToSolidLayer");
                    c.AddEvent("ToggleDown", "SwitchToFloorLayer");
                });
            }

            // The field is a mesh prefab with the MagnetField material. The glow is a sprite
            // prefab with its own animator, plus two more controllers, Push and Pull, which are
            // stored on MagneticGlow rather than attached to an Animator.
            GameObject field = Host.Prefab(() => Build.Object("MagnetField"));
            Build.Add<MeshRenderer>(field, r => r.sharedMaterial = Build.Material("MagnetField"));
            Build.Art(field.AddComponent<MagneticField>());
            GameObject glow = Prefab("MagnetGlow", null, "GUI");
            Animate(glow, "Glow");
            Build.Add<MagneticGlow>(glow, g =>
            {
                g.PushAnimator = new RuntimeAnimatorController { name = "MagnetGlowPush", DefaultState = "Push" };
                g.PullAnimator = new RuntimeAnimatorController { name = "MagnetGlowPull", DefaultState = "Pull" };
            });
            // All four magnets share the field and glow prefabs. The last argument to Magnet sets
            // IsPushing: false for the pull variants, true for the push ones.
            MagnetBlock magnetPull = Block<MagnetBlock>("MagnetPull", "M", null, Solid, b => Magnet(b, field, glow, false));
            MagnetBlock magnetPush = Block<MagnetBlock>("MagnetPush", "m", null, Solid, b => Magnet(b, field, glow, true));
            MagnetBlockSwapping swapPull = Block<MagnetBlockSwapping>("SwappingMagnetPull", "S", null, Solid, b => Magnet(b, field, glow, false));
            MagnetBlockSwapping swapPush = Block<MagnetBlockSwapping>("SwappingMagnetPush", "s", null, Solid, b => Magnet(b, field, glow, true));
            // Both swapping magnets reference both prefabs, push and pull, and start in the same
            // default animator state.
            foreach (MagnetBlockSwapping swapping in new[] { swapPull, swapPush })
            {
                swapping.PushPrefab = swapPush.gameObject;
                swapping.PullPrefab = swapPull.gameObject;
                Animate(swapping.gameObject, "red magnet button pull");
            }

            // The puddle and ripple are plain sprite prefabs on the Floor layer. The shadow holds
            // the puddle and is built before the monster, which holds both the shadow and the
            // ripple.
            GameObject puddle = Prefab("Puddle", null, Floor);
            GameObject ripple = Prefab("PuddleRipple", null, Floor);
            EatingBlockShadow shadow = Block<EatingBlockShadow>("MonsterShadow", "O", Globals.Tags.EatingBlockShadow, Floor, s => s.PuddlePrefab = puddle);
            // The IsOpen bool switches the shadow between its open and closed idle states.
            Animate(shadow.gameObject, "doorClosed_Idle", c =>
            {
                c.AddBool("IsOpen", true, "doorOpen_Idle");
                c.AddBool("IsOpen", false, "doorClosed_Idle");
            });
            // The monster's renderer gets the Monster material, and AltMonster is kept on the
            // component as a second material.
            EatingBlock monster = Block<EatingBlock>("Monster", "E", null, Solid, m =>
            {
                m.Collides = m.StopsMagnets = true;
                m.ShadowPrefab = shadow.gameObject;
                m.PuddleRipplePrefab = ripple;
                m.AltMonsterMaterial = Build.Material("AltMonster");
                m.GetComponent<SpriteRenderer>().sharedMaterial = Build.Material("Monster");
            });
            // Triggers move the monster from Idle to WaitingForTeleport on BroomEaten, and back to
            // Idle on Teleported.
            Animate(monster.gameObject, "Idle", c =>
            {
                c.AddTrigger("BroomEaten", "WaitingForTeleport");
                c.AddTrigger("Teleported", "Idle");
            });

            FamiliarBlockNormal familiar = Block<FamiliarBlockNormal>("Familiar", "F", Globals.Tags.FamiliarBlockNormal, Solid, b => Movable(b, sparkle));
            Animate(familiar.gameObject, "FacingSouth");
            // The ghost is movable like the familiar and gets three eye prefabs, one each for
            // south, east and west, all on the Solid layer.
            FamiliarBlockGhost ghost = Block<FamiliarBlockGhost>("Ghost", "G", Globals.Tags.FamiliarBlockGhost, Solid, g =>
            {
                Movable(g, sparkle);
                g.SouthEyesPrefab = Prefab("GhostEyesSouth", null, Solid);
                g.EastEyesPrefab = Prefab("GhostEyesEast", null, Solid);
                g.WestEyesPrefab = Prefab("GhostEyesWest", null, Solid);
            });
            Animate(ghost.gameObject, "FacingSouth");
            // A particle prefab capped at 8 particles, with a renderer added after the particle
            // system.
            GameObject pitParticles = Host.Prefab(() => Build.Object("FamiliarPitParticles"));
            Build.Add<ParticleSystem>(pitParticles, p => p.maxParticles = 8);
            pitParticles.AddComponent<ParticleSystemRenderer>();
            // Pit accepts a FamiliarDeathBlock, so FamiliarDeathBlock derives from DeathBlock. The
            // familiar pit gets the same corner setup plus the particle prefab.
            FamiliarDeathBlock familiarPit = Block<FamiliarDeathBlock>("FamiliarPit", "Y", Globals.Tags.DeathBlockFamiliar, Floor, p =>
            {
                Pit(p);
                p.PitParticleEffectPrefab = pitParticles;
            });

            // All 20 blocks built above, handed to the grid in BuildMain. Assigning this array is
            // what RegisterAll's check looks for; it happens here, before the themes and the
            // tutorial and popup prefabs are built.
            blockPrefabs = new Block[]
            {
                wall, decoration, broom, rug, dust, pit, breakable, vertical, horizontal, toggleUp, toggleDown,
                magnetPull, magnetPush, swapPull, swapPush, monster, shadow, familiar, ghost, familiarPit,
            };

            // One teleport cloud on the GUI layer and one outside wall on the Grid Background
            // layer.
            teleportCloud = Prefab("TeleportCloud", null, "GUI");
            outsideWall = Prefab("OutsideWall", null, "Grid Background");
            themes = new Dictionary<string, LevelTheme>();
            // One theme per level folder, keyed by the full folder path and named after its last
            // segment: folder a/b gives bTheme, with sprite bThemeOutside and texture bThemeFloor.
            // For a folder with no slash, LastIndexOf returns -1, so the whole string is used. A
            // folder listed twice leaves only the later theme.
            foreach (string folder in Globals.LevelFolders)
            {
                string name = folder.Substring(folder.LastIndexOf('/') + 1) + "Theme";
                LevelTheme theme = Host.Prefab(() => Build.Object(name)).AddComponent<LevelTheme>();
                theme.OutsideColor = Build.Sprite(name + "Outside");
                theme.FloorTexture = Build.Texture(name + "Floor");
                themes[folder] = theme;
            }

            // The tutorial, text box and purchase popup prefabs are registered under
            // RealTimePrefabs paths.
            BuildTutorialPrefabs();
            Host.RegisterPrefab("RealTimePrefabs/GenericTextBox", BuildTextBoxPrefab());
            Host.RegisterPrefab("RealTimePrefabs/PurchasePopup", BuildPurchasePopupPrefab());
        }

        /// <summary>
        /// Used for the broom, dust, familiar and ghost: sets all three collision and magnet flags,
        /// plus the shared sparkle.
        /// </summary>
        private static void Movable(MovableBlock block, GameObject sparkle)
        {
            block.Collides = block.StopsMagnets = block.GetsMagnetized = true;
            block.SparklePrefab = sparkle;
        }

        /// <summary>
        /// Four corner prefabs, one for each diagonal direction, all on the Floor layer.
        /// </summary>
        private static void Pit(DeathBlock pit)
        {
            pit.CornerPrefabNE = Prefab("PitCornerNE", null, Floor);
            pit.CornerPrefabNW = Prefab("PitCornerNW", null, Floor);
            pit.CornerPrefabSE = Prefab("PitCornerSE", null, Floor);
            pit.CornerPrefabSW = Prefab("PitCornerSW", null, Floor);
        }

        private static void Obstacle(ObstacleBlock obstacle, GameObject data, bool vertical)
        {
            obstacle.Collides = obstacle.StopsMagnets = true;
            obstacle.IsVertical = vertical;
            obstacle.ObstacleDataPrefab = data;
        }

        /// <summary>
        /// IsPushing tells push magnets from pull ones; the field and glow prefabs are the same for
        /// all four magnet blocks.
        /// </summary>
        private static void Magnet(MagnetBlock magnet, GameObject field, GameObject glow, bool pushing)
        {
            magnet.Collides = magnet.StopsMagnets = true;
            magnet.IsPushing = pushing;
            magnet.MagnetFieldPrefab = field;
            magnet.MagnetGlowPrefab = glow;
        }

        private static void BuildTutorialPrefabs()
        {
            GameObject shadow = Prefab("DragTutorialShadow", null, "GUI");
            // The drag shadow moves 2 tiles, waits 0.3 before dying and has a slowness of 2.
            // DragCursorTutorial holds a reference to this component.
            DragTutorialShadow shadowScript = Build.Add<DragTutorialShadow>(shadow, s =>
            {
                s.NumberOfTilesToMove = 2f;
                s.TimeBeforeDying = 0.3f;
                s.SlownessFactor = 2f;
            });

            Tutorial<DragCursorTutorial>(t =>
            {
                t.InitialAppearanceDelay = 0.5f;
                t.ClickAnimationTime = 0.3f;
                t.ClickWaitTime = 0.2f;
                t.DragAnimationTime = 0.5f;
                t.DragShadowPrefab = shadowScript;
            });
            // TapTimes takes a TapCursorTutorial yet is passed for the other two tap types, so
            // those types derive from TapCursorTutorial. All three get the same timings.
            Tutorial<TapCursorTutorial>(TapTimes);
            Tutorial<TapTutorialOtherCursor>(TapTimes);
            Tutorial<TapMagnetTutorial>(TapTimes);
            // These two take no setup and only get an animator, starting in Push and Sweep.
            Animate(Tutorial<DustPushTutorial>(null).gameObject, "Push");
            Animate(Tutorial<RugDirtTutorial>(null).gameObject, "Sweep");
        }

        private static void TapTimes(TapCursorTutorial tutorial)
        {
            tutorial.InitialAppearanceDelay = 0.5f;
            tutorial.ClickAnimationTime = 0.3f;
            tutorial.ClickWaitTime = 0.3f;
            tutorial.ClickInvisibleTime = 0.5f;
        }

        /// <summary>
        /// The object and its sprite are named after the type, and the prefab is registered under
        /// RealTimePrefabs/Tutorial/ plus that name; DragCursorTutorial, for example, goes to
        /// RealTimePrefabs/Tutorial/DragCursorTutorial.
        /// </summary>
        private static T Tutorial<T>(System.Action<T> setup) where T : TutorialObject
        {
            GameObject go = Prefab(typeof(T).Name, null, "GUI");
            T tutorial = Build.Add(go, setup);
            Host.RegisterPrefab("RealTimePrefabs/Tutorial/" + typeof(T).Name, go);
            return tutorial;
        }

        private static RectTransform PopupRoot(string name)
        {
            // The root has no parent and sits at half the screen size, (Width / 2, Height / 2),
            // unlike the menu objects placed around 0. Its own Canvas makes it a canvas root.
            RectTransform root = Build.Rect(name, null, Build.Width / 2f, Build.Height / 2f, Build.Width, Build.Height);
            root.gameObject.AddComponent<Canvas>();
            return root;
        }

        /// <summary>
        /// Three UnityEvents are created fresh. The other parts hang off the 1000 by 700 image, and
        /// the feedback button is given null where the other buttons get a handler.
        /// </summary>
        private static GameObject BuildTextBoxPrefab()
        {
            return Host.Prefab(() =>
            {
                RectTransform root = PopupRoot("GenericTextBox");
                GenericTextBoxController box = root.gameObject.AddComponent<GenericTextBoxController>();
                box.OnOpen = new UnityEvent();
                box.OnClose = new UnityEvent();
                box.OnWallpaperContinue = new UnityEvent();
                box.MainImage = Build.Image("TextBoxImage", root, 0f, 0f, 1000f, 700f);
                box.MainText = Build.Text("TextBoxText", box.MainImage.transform, 0f, 100f);
                box.FBIImage = Build.Image("FBIWarningImage", box.MainImage.transform, 0f, 250f);
                box.CloseButton = Build.Button("CloseButton", box.MainImage.transform, 0f, -250f, box.Close, "");
                box.WallpaperContinueButton = Build.Button("ContinueButton", box.MainImage.transform, 250f, -250f, box.ClickWallpaperContinue, "").gameObject;
                box.BetaFeedbackButton = Build.Button("FeedbackButton", box.MainImage.transform, -250f, -250f, null, "Feedback").gameObject;
                return root.gameObject;
            });
        }

        /// <summary>
        /// The close button at (450, 350) sits 50 in from the right and top edges of the 1000 by
        /// 800 panel. The three bullet texts are 100 apart.
        /// </summary>
        private static GameObject BuildPurchasePopupPrefab()
        {
            return Host.Prefab(() =>
            {
                RectTransform root = PopupRoot("PurchasePopup");
                PurchasePopup popup = root.gameObject.AddComponent<PurchasePopup>();
                Image panel = Build.Image("PurchasePanel", root, 0f, 0f, 1000f, 800f);
                popup.BulletPointLevels = Build.Text("BulletPointLevels", panel.transform, 0f, 200f);
                popup.BulletPointMechanics = Build.Text("BulletPointMechanics", panel.transform, 0f, 100f);
                popup.BulletPointSkins = Build.Text("BulletPointSkins", panel.transform, 0f, 0f);
                popup.PurchaseButton = Build.Button("PurchaseButton", panel.transform, 0f, -200f, popup.ClickPurchase, "");
                popup.BuyButtonText = popup.PurchaseButton.GetComponentInChildren<Text>();
                popup.CloseButton = Build.Button("PurchaseCloseButton", panel.transform, 450f, 350f, popup.ClickClose, "X");
                return root.gameObject;
            });
        }

        // -- Scenes -----------------------------------------------------------

        public static void BuildMain()
        {
            // The grid's prefabs all come from the static fields filled by BuildPrefabs, so this
            // builder relies on RegisterAll having run. The first level folder supplies both the
            // starting folder and the default theme.
            AddCommon();

            GameObject gridObject = Build.Object("Grid");
            Build.Add<MeshRenderer>(gridObject, r => r.sharedMaterial = Build.Material("Floor"));
            GridManager grid = Build.Art(gridObject.AddComponent<GridManager>());
            grid.LevelFolder = Globals.LevelFolders[0];
            grid.AllBlockPrefabs = blockPrefabs;
            grid.FakeBackgroundWallPrefab = outsideWall;
            grid.TeleportPrefabForeground = teleportCloud;
            grid.TeleportPrefabBackground = teleportCloud;
            grid.DefaultLevelStyle = themes[Globals.LevelFolders[0]];
            // One entry per folder, in LevelFolders order. Music is loaded by theme name plus
            // Music, so bTheme uses bThemeMusic.
            grid.LevelStyles = Globals.LevelFolders.Select(folder => new ThemeKVP
            {
                FolderName = folder,
                ThemePrefab = themes[folder],
                Music = Build.Sound(themes[folder].name + "Music"),
            }).ToArray();

            RectTransform canvas = (RectTransform)Build.Canvas("Canvas").transform;
            Text levelNumberText = Build.Text("LevelNumber", canvas, 0f, 470f);
            LevelNumberText levelNumber = Build.Add<LevelNumberText>(levelNumberText.gameObject, n => LevelNumberStyle(n));
            grid.LevelNumberUiText = levelNumber;
            // Pause sits at the top-left and undo at the top-right. The grid and the undo updater
            // reference each other, and both buttons are listed in GuiButtons.
            Button pauseButton = Build.Button("PauseButton", canvas, -860f, 440f, grid.OpenPauseMenu);
            Button undoButton = Build.Button("UndoButton", canvas, 860f, 440f, grid.UndoMove, false);
            grid.UndoButton = Build.Add<UndoButtonUpdater>(undoButton.gameObject, u => u.Grid = grid);
            grid.GuiButtons = new[] { (RectTransform)pauseButton.transform, (RectTransform)undoButton.transform };

            // The game's level number is passed to the pause menu, which stores it beside its own.
            grid.FinishLevelScreen = BuildFinishScreen();
            grid.PauseMenu = BuildPauseMenu(levelNumber);

            // Debug colours: white for labels and borders, red for Collides, blue for StopsMagnets
            // and grey for Pushable. A chained assignment sets label and border together.
            Build.Add<DebugDrawer>(Build.Object("DebugDrawer"), d =>
            {
                Build.Art(d);
                d.Grid = grid;
                d.TimeScale = 1f;
                d.LabelColor = d.BorderColor = Color.white;
                d.CollidesColor = Color.red;
                d.StopsMagnetsColor = Color.blue;
                d.PushableColor = Color.gray;
            });
            Build.Add<FramesPerSecondDisplay>(Build.Object("FramesPerSecondDisplay"), f => f.UpdateInterval = 0.5f);
        }

        /// <summary>
        /// Shared by the in-game and pause-menu level numbers, so both get the same colour and
        /// timings.
        /// </summary>
        private static void LevelNumberStyle(LevelNumberText levelNumber)
        {
            levelNumber.TextColor = Color.white;
            levelNumber.WaitSeconds = 0.3f;
            levelNumber.FadeSeconds = 0.5f;
        }

        private static FinishLevelScreenController BuildFinishScreen()
        {
            RectTransform root = PopupRoot("FinishLevelScreen");
            // The whole screen is deactivated at its root before anything is added to it.
            root.gameObject.SetActive(false);
            FinishLevelScreenController finish = root.gameObject.AddComponent<FinishLevelScreenController>();
            finish.Background_12 = Build.Image("Background_12", root, 0f, 0f, Build.Width, Build.Height);
            finish.Background_3 = Build.Image("Background_3", root, 0f, 0f, Build.Width, Build.Height);
            finish.BunnyBackground = Build.Image("BunnyBackground", root, 0f, 100f);
            finish.Shine_L = Build.Image("Shine_L", root, -300f, 100f);
            finish.Shine_C = Build.Image("Shine_C", root, 0f, 150f);
            finish.Shine_R = Build.Image("Shine_R", root, 300f, 100f);
            finish.Shine_L_Blue = Build.Image("Shine_L_Blue", root, -300f, 100f);
            finish.Shine_C_Blue = Build.Image("Shine_C_Blue", root, 0f, 150f);
            finish.BigBunny_1 = Build.Image("BigBunny_1", root, 0f, 150f);
            finish.BigBunny_2 = Build.Image("BigBunny_2", root, -150f, 125f);
            finish.BigBunny_3 = Build.Image("BigBunny_3", root, 0f, 125f);
            finish.Puff_L = Build.Image("Puff_L", root, -300f, 50f);
            finish.Puff_C = Build.Image("Puff_C", root, 0f, 75f);
            finish.Puff_R = Build.Image("Puff_R", root, 300f, 50f);
            finish.WinMessage_12 = Build.Image("WinMessage_12", root, 0f, 380f, 800f, 120f);
            finish.WinText_12 = Build.Text("WinText_12", finish.WinMessage_12.transform);
            finish.WinMessage_3 = Build.Image("WinMessage_3", root, 0f, 380f, 800f, 120f);
            finish.WinText_3 = Build.Text("WinText_3", finish.WinMessage_3.transform);

            finish.RestartButton = Build.Button("RestartButton", root, -300f, -350f, finish.RestartClicked).gameObject;
            finish.UndoButton = Build.Button("UndoButton", root, 0f, -350f, finish.UndoClicked).gameObject;
            finish.PlayButton = Build.Button("PlayButton", root, 300f, -350f, finish.PlayClicked).gameObject;
            // PlayButton, KeyButton and KeyButtonGlow all sit at (300, -350).
            finish.KeyButton = Build.Button("KeyButton", root, 300f, -350f, finish.KeyButtonClicked).gameObject;
            finish.KeyButtonGlow = Build.Image("KeyButtonGlow", root, 300f, -350f).gameObject;

            RectTransform unlockRow = Build.Rect("UnlockRow", root, 0f, -150f, 1200f, 200f);
            finish.UnlockRow = unlockRow.gameObject;
            finish.TextNoMoreAds = Build.Text("TextNoMoreAds", unlockRow, -300f, 50f);
            finish.TextAndSweetBonuses = Build.Text("TextAndSweetBonuses", unlockRow, -300f, -50f);
            finish.BuyButton = Build.Button("BuyButton", unlockRow, 300f, 0f, finish.BuyClicked, "");
            // The true argument makes the search include inactive objects. The screen's root was
            // deactivated above, which makes every child inactive in the hierarchy.
            finish.TextBuyButton = finish.BuyButton.GetComponentInChildren<Text>(true);
            return finish;
        }

        /// <summary>A menu panel whose animator shows it while "Active" is set.</summary>
        private static Image ShowHidePanel(string name, RectTransform root)
        {
            // Every panel made here is 800 by 900, and its animator starts in Hidden.
            Image panel = Build.Image(name, root, 0f, 0f, 800f, 900f);
            Animate(panel.gameObject, "Hidden", c =>
            {
                c.AddBool("Active", true, "Shown");
                c.AddBool("Active", false, "Hidden");
            });
            return panel;
        }

        private static PauseMenuController BuildPauseMenu(LevelNumberText gameLevelNumber)
        {
            RectTransform pauseRoot = PopupRoot("PauseMenu");
            // The pause menu and its options menu are separate inactive canvas roots that
            // reference each other through options.PauseController and pause.OptionsMenu.
            pauseRoot.gameObject.SetActive(false);
            PauseMenuController pause = pauseRoot.gameObject.AddComponent<PauseMenuController>();
            Image pausePanel = ShowHidePanel("PausePanel", pauseRoot);
            Text pauseNumberText = Build.Text("PauseLevelNumber", pausePanel.transform, 0f, 350f);
            pause.PauseLevelNumber = Build.Add<LevelNumberText>(pauseNumberText.gameObject, n => LevelNumberStyle(n));
            pause.GameLevelNumber = gameLevelNumber;
            Build.Button("ResumeButton", pausePanel.transform, 0f, 150f, pause.Resume, "Resume");
            Build.Button("RestartButton", pausePanel.transform, 0f, 0f, pause.Restart, "Restart");
            Build.Button("MenuButton", pausePanel.transform, 0f, -150f, pause.Menu, "Menu");
            Build.Button("OptionsButton", pausePanel.transform, 0f, -300f, pause.Options, "Options");

            RectTransform optionsRoot = PopupRoot("PauseOptionsMenu");
            optionsRoot.gameObject.SetActive(false);
            OptionsMenuControllerPauseMenu options = optionsRoot.gameObject.AddComponent<OptionsMenuControllerPauseMenu>();
            Image optionsPanel = ShowHidePanel("OptionsPanel", optionsRoot);
            options.PauseController = pause;
            // These are the same controls as the main menu's options, but with labelled buttons,
            // and SoundVolumeSlider is added directly once both sliders exist.
            options.musicSlider = Build.Slider("MusicSlider", optionsPanel.transform, 0f, 250f, options.SetMusicVolume);
            options.soundSlider = Build.Slider("SoundSlider", optionsPanel.transform, 0f, 150f, options.SetSoundVolume);
            options.musicSlider.gameObject.AddComponent<SoundVolumeSlider>();
            options.soundSlider.gameObject.AddComponent<SoundVolumeSlider>();
            options.musicMuteImage = Build.Image("MusicMuteImage", optionsPanel.transform, -300f, 250f);
            options.soundMuteImage = Build.Image("SoundMuteImage", optionsPanel.transform, -300f, 150f);
            options.LanguageText = Build.Text("LanguageText", optionsPanel.transform, 0f, 30f);
            Build.Button("EnglishButton", optionsPanel.transform, -250f, -80f, options.SetLanguageEnglish, "English");
            Build.Button("FrenchButton", optionsPanel.transform, 0f, -80f, options.SetLanguageFrench, "Français");
            Build.Button("SpanishButton", optionsPanel.transform, 250f, -80f, options.SetLanguageSpanish, "Español");
            Build.Button("OptionsBackButton", optionsPanel.transform, 0f, -300f, options.EndMenu, "Back");
            pause.OptionsMenu = options;
            return pause;
        }

        public static void BuildLoadingScreen()
        {
            AddCommon();
            RectTransform canvas = (RectTransform)Build.Canvas("Canvas").transform;
            LoadingScreenController loading = Build.Object("LoadingScreen").AddComponent<LoadingScreenController>();
            Image bar = Build.Image("LoadingBar", canvas, 0f, -300f, 1200f, 60f);
            // The anchors are changed after Build.Image has placed the bar, so they span the
            // canvas from corner to corner. The controller gets the bar's object, not the Image.
            bar.rectTransform.anchorMin = new Vector2(0f, 0f);
            bar.rectTransform.anchorMax = new Vector2(1f, 1f);
            loading.Image = bar.gameObject;
            loading.LoadingText = Build.Text("LoadingText", canvas, 0f, 0f);
        }

        /// <summary>
        /// The demo scene holds only the common objects and a DemoStartGui with a total fade time
        /// of 1.
        /// </summary>
        public static void BuildDemoMenu()
        {
            AddCommon();
            Build.Add<DemoStartGui>(Build.Object("DemoStartGui"), d =>
            {
                Build.Art(d);
                d.TotalFadeTime = 1f;
            });
        }
    }
}
