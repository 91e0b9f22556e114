/*
 * Loads the text files of one level pack, parses the selected level into a grid where each tile
 * holds a list of blocks, scales that grid to fit the main camera, and runs the turn loop that
 * drives play. Each Update, once no block has an outstanding wait, DoTick collects an action from
 * every live block, resolves actors claimed by more than one action tree, and executes the trees
 * that remain. Blocks bracket their animations with RegisterWait and CompletedWait, so the next
 * tick is held until they finish. When a move ends with an undoable action, a snapshot of the
 * serializable blocks is pushed, but only after every newly instantiated block has called
 * RegisterStart; undo reloads the top snapshot. Failing, finishing and pausing each run a
 * coroutine that grays the scene, shows the finish screen, or freezes animation, and GetInput
 * turns taps and swipes into block requests followed by a tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GridManager : MonoBehaviour
{
    /// <summary>
    /// Name of the text asset in the level folder that lists level names in play order, one per
    /// line.
    /// </summary>
    private const string LevelOrderFileName = "level_order";

    /// <summary>
    /// GUI.depth used for the fade and undo flash overlays in OnGUI; lower depth values are drawn
    /// over other OnGUI output.
    /// </summary>
    private const int FadeDepth = -1000;

    /// <summary>
    /// Folder under Resources/Levels to load from; Start replaces it with
    /// Globals.CurrentLevelPackFolder whenever that is non-empty.
    /// </summary>
    public string LevelFolder;
    public bool ShowLevelDropdown;
    public bool PrintActionTrees;

    /// <summary>
    /// The first character of each prefab's LevelChar keys TileDictionary, which Deserialize uses
    /// to map parsed level characters back to prefabs.
    /// </summary>
    public Block[] AllBlockPrefabs;
    /// <summary>
    /// Sprite tile cloned over every camera-visible tile that lies outside the grid bounds.
    /// </summary>
    public GameObject FakeBackgroundWallPrefab;

    public GameObject TeleportPrefabForeground;
    public GameObject TeleportPrefabBackground;

    public LevelTheme DefaultLevelStyle;
    /// <summary>
    /// Each FolderName must be unique: Start adds them to themeDictionary with Dictionary.Add,
    /// which throws on a duplicate key.
    /// </summary>
    public ThemeKVP[] LevelStyles;

    private Dictionary<string, LevelTheme> themeDictionary;

    public RectTransform[] GuiButtons;

    private MeshRenderer floorMeshRenderer;

    /// <summary>
    /// Outside walls built for the current level; every load destroys all of them and builds a new
    /// set.
    /// </summary>
    private HashSet<GameObject> outsideWalls;

    /// <summary>
    /// gridArray[x, y] holds every block on tile (x, y); its dimensions define GridWidth and
    /// GridHeight, and cells are null between Clear and the next PopulateGrid.
    /// </summary>
    private List<Block>[,] gridArray;
    /// <summary>
    /// Block height and width are always set equal by RefreshGridView, so tiles are square in world
    /// units.
    /// </summary>
    private float blockHeight;
    private float blockWidth;
    private float worldHeight;
    private float worldWidth;
    /// <summary>
    /// World position of the grid's bottom-left corner; the tile and world conversions below
    /// measure from it.
    /// </summary>
    private Vector2 GridBottomLeftWorld { get; set; }

    public Dictionary<char, GameObject> TileDictionary { get; private set; }

    /// <summary>
    /// Number of outstanding waits per block; a requested tick runs only once this is empty.
    /// </summary>
    private Dictionary<Block, int> waitingForBlocks;

    /// <summary>
    /// shouldTickNextUpdate requests a tick; isProcessingTick is true only inside DoTick;
    /// isDoingMove stays true from the first tick of a move until an Update finds no tick pending.
    /// </summary>
    private bool shouldTickNextUpdate;
    private bool isProcessingTick;
    private bool isDoingMove;

    /// <summary>
    /// Blocks that were instantiated but have not yet called RegisterStart; a pending snapshot is
    /// held back until this set is empty.
    /// </summary>
    private HashSet<Block> needsToStart;
    private bool waitingToSnapshot;

    /// <summary>
    /// Set when any action executed during the current move is undoable; OnMoveEnd reads it to
    /// decide whether to snapshot.
    /// </summary>
    private bool isMoveUndoable;

    /// <summary>
    /// Top-level actions for the tick in progress; the index of each one serves as its tree index
    /// during conflict resolution.
    /// </summary>
    private List<Action> actions;

    /// <summary>
    /// Level assets in play order; index i here matches entry i of levelSelectList and the combo
    /// box.
    /// </summary>
    private TextAsset[] levelTextAssets;
    private GUIContent[] levelSelectList;
    private GuiComboBox comboBoxControl;
    private GUIStyle listStyle;

    private int selectedLevelIndex;
    /// <summary>
    /// Dirt counted when the level loaded; FinishLevelCoroutine subtracts what is left to get the
    /// amount collected.
    /// </summary>
    private int numberOfDirtBlocksTotal;
    public int NumberOfDirtBlocksLeft { get; private set; }

    public Texture2D SnapshotFlashTexture;
    /// <summary>
    /// Alpha of the full-screen flash that UndoMoveCoroutine ramps between 0 and 0.3.
    /// </summary>
    private float flashingAlpha;

    /// <summary>
    /// Holds up to 1000 snapshots with the current state on top; after a load its bottom entry is
    /// the level's starting state.
    /// </summary>
    public LimitedStack<Snapshot> snapshotStack { get; private set; }

    public float BlockLength { get { return blockWidth; } }

    private AudioManager audioPlayer;

    /// <summary>
    /// Alpha of the full-screen fade drawn while isFading is set, driven by GoToNextLevel.
    /// </summary>
    private float fadeAlpha;
    private bool isFading;
    public Texture2D FadeTexture;

    public FinishLevelScreenController FinishLevelScreen;

    public Material GrayscaleMaterial;

    private bool isLevelFailed;
    private bool isLevelBeaten;

    public PauseMenuController PauseMenu;
    private bool isLevelPaused;

    public UndoButtonUpdater UndoButton;

    public LevelNumberText LevelNumberUiText;

    /// <summary>
    /// Per-level analytics counters; Reset zeroes them when switching levels and counts only
    /// restarts otherwise.
    /// </summary>
    private int analyticsUndoCount;
    private int analyticsResetCount;
    private int analyticsDeathCount;
    private DateTime analyticsStartTime;

    /// <summary>
    /// Set when two different action trees claim the same actor during a tick; used only to decide
    /// whether resolved actions are logged.
    /// </summary>
    private bool conflictDetected;

    /// <summary>
    /// The order matters: TileDictionary must exist before Parser.ValidBlockNames is set, and
    /// themeDictionary, the combo box and the camera sizes must all exist before
    /// InitializeGridFromDropdown runs.
    /// </summary>
    private void Start()
    {
        audioPlayer = AudioManager.Singleton;
        // Starts with a 0x0 grid, so GridWidth and GridHeight are 0 and the first Clear during
        // loading has nothing to visit.
        gridArray = new List<Block>[0, 0];

        needsToStart = new HashSet<Block>();
        actions = new List<Action>();

        // A pack chosen before this scene overrides the LevelFolder set in the inspector;
        // otherwise the saved game state is loaded.
        if (!string.IsNullOrEmpty(Globals.CurrentLevelPackFolder)) {
            LevelFolder = Globals.CurrentLevelPackFolder;
        } else {
            GameState.Singleton.Load();
        }

        // Returns every text asset in the folder, including the level_order file itself.
        levelTextAssets = Resources.LoadAll<TextAsset>("Levels/" + LevelFolder);
        TextAsset levelOrder = levelTextAssets.FirstOrDefault(levelFile => levelFile.name == LevelOrderFileName);
        if (levelOrder != null) {
            // use LevelOrderFile to populate asset list.
            var levelNames = levelOrder.text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            levelSelectList = levelNames.Select(name => new GUIContent(name)).ToArray();
            TextAsset[] sortedLevelAssets = new TextAsset[levelNames.Length];
            for (int i = 0; i < levelNames.Length; i++) {
                // First throws when a listed name has no matching asset; blank lines never reach
                // this loop because RemoveEmptyEntries drops them.
                sortedLevelAssets[i] = levelTextAssets.First(asset => asset.name == levelNames[i]);
            }

            levelTextAssets = sortedLevelAssets;
        } else {
            // populate asset list based on the result from Resources.LoadAll
            // (which is not guaranteed to be alphabetical, but in practice seems to be).
            levelSelectList = levelTextAssets.Select(level => new GUIContent(level.name)).ToArray();
        }

        populateTileDictionary();
        Parser.ValidBlockNames = new HashSet<char>(TileDictionary.Keys);

        listStyle = new GUIStyle();
        listStyle.normal.textColor = Color.white;
        listStyle.onHover.background = listStyle.hover.background = new Texture2D(2, 2);
        listStyle.padding.left = 4;
        listStyle.padding.right = 4;
        listStyle.padding.top = 4;
        listStyle.padding.bottom = 4;

        outsideWalls = new HashSet<GameObject>();

        // The dropdown runs from 2.5% to 25% of the screen width, sits at the top edge and is 20
        // pixels tall.
        Rect dropdownRect = new Rect(Screen.width * 0.025f, 0, Screen.width * 0.225f, 20f);
        // levelSelectList is indexed at selectedLevelIndex, which is still 0 here, so a folder
        // with no levels makes this line throw.
        comboBoxControl = new GuiComboBox(dropdownRect, levelSelectList[selectedLevelIndex], levelSelectList, "button", "box", listStyle);

        // Orthographic size is half the visible height, so size 5 with a 16:9 aspect gives a view
        // of 10 by about 17.78 world units.
        worldHeight = Camera.main.orthographicSize * 2f;
        worldWidth = worldHeight * Camera.main.aspect;

        floorMeshRenderer = GetComponent<MeshRenderer>();
        floorMeshRenderer.sortingLayerName = "Grid Background";
        floorMeshRenderer.sortingOrder = 1;

        themeDictionary = new Dictionary<string, LevelTheme>();
        foreach (ThemeKVP kvp in LevelStyles) {
            themeDictionary.Add(kvp.FolderName, kvp.ThemePrefab);
        }

        // Looks up the theme entry for the current folder; when its Music is null, the shared
        // level music plays.
        ThemeKVP currentTheme = Array.Find(LevelStyles, i => i.FolderName == LevelFolder);
        if (currentTheme.Music == null) {
            MusicManager.Singleton.PlayMusic(MusicManager.Singleton.LevelMusic);
        } else {
            MusicManager.Singleton.PlayMusic(currentTheme.Music);
        }

        // Jumps to the level index stored in Globals, then reads back the index the combo box
        // actually settled on, so Update does not see a change and reload.
        comboBoxControl.SwitchIndex(Globals.CurrentLevelIndex);
        selectedLevelIndex = comboBoxControl.SelectedItemIndex;
        InitializeGridFromDropdown();
    }

    /// <summary>
    /// Loads the level chosen in the dropdown: parses it, rebuilds the grid and the view, starts a
    /// fresh undo history, sends start analytics, rebuilds the outside walls for the theme and
    /// shows the level number. If the index is past the last asset, it only logs an error.
    /// </summary>
    private void InitializeGridFromDropdown()
    {
        if (levelTextAssets.Length > selectedLevelIndex)
        {
            // Saves the chosen level index for the current pack in Globals.
            Globals.SetCurrentLevelIndex(Globals.CurrentLevelPackIndex, comboBoxControl.SelectedItemIndex);

            // waitingForBlocks must exist before ResetState clears it a few lines below.
            waitingForBlocks = new Dictionary<Block, int>();

            TextAsset currentLevelAsset = levelTextAssets[selectedLevelIndex];
            Parser.GridData gridData = Parser.ParseLevel(currentLevelAsset.text);

            analyticsStartTime = DateTime.Now;
            // Two start events are sent, one keyed by the level asset name and one by the
            // zero-padded pack-level number.
            string startEvent = string.Format("Levels:{0}:Start", Utilities.GASafe(currentLevelAsset.name));
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(startEvent);
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
                GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart,
                Utilities.GASafe(LevelFolder),
                (selectedLevelIndex + 1).ToString());

            string numberedStartEvent = string.Format("Levels:{0}:Start", GetAnalyticsLevelName());
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(numberedStartEvent);

            // Destroys the previous level's blocks and allocates a grid of the parsed size; every
            // cell stays null until PopulateGrid puts a list in it.
            Clear(gridData.width, gridData.height);
            ResetState();
            PopulateGrid(gridData.dataSet);
            // The floor texture repeats once per 2x2 tiles, so an 8x6 grid gets a scale of (4, 3).
            floorMeshRenderer.material.mainTextureScale = new Vector2(GridWidth / 2f, GridHeight / 2f);
            // Replaced again after PopulateGrid, which discards any waits registered while the new
            // blocks were being created.
            waitingForBlocks = new Dictionary<Block, int>();
            // Passing true makes every block receive Initialize with its tile coordinates.
            RefreshGridView(true);
            numberOfDirtBlocksTotal = GetDirtCount();
            NumberOfDirtBlocksLeft = numberOfDirtBlocksTotal;

            snapshotStack = new LimitedStack<Snapshot>(1000);

            // The first snapshot is taken by Update once every new block has called RegisterStart,
            // so the starting layout sits at the bottom of the stack.
            waitingToSnapshot = true;

            // The opening tick is requested one frame later, not in this frame.
            SuggestTickInOneFrame();


            if (outsideWalls == null) {
                outsideWalls = new HashSet<GameObject>();
            }
            // Iterates over a copy because the set is cleared once the walls are destroyed.
            List<GameObject> outsideWallsList = outsideWalls.ToList();
            foreach(var wall in outsideWallsList) {
                Destroy(wall);
            }
            outsideWalls.Clear();

            // Converts the camera's world corners to tile coordinates; the conversion truncates,
            // so the top limit is extended by one tile on each axis to cover the partly visible
            // edge.
            IntVector2 bottomLimit = WorldPositionToTilePosition(-worldWidth / 2, -worldHeight / 2);
            IntVector2 topLimit = WorldPositionToTilePosition(worldWidth / 2, worldHeight / 2);
            topLimit.x++;
            topLimit.y++;

            // Uses the default theme unless this folder has its own entry.
            LevelTheme theme = DefaultLevelStyle;
            if (themeDictionary.ContainsKey(LevelFolder)) {
                theme = themeDictionary[LevelFolder];
            }

            theme.SetLevelTheme(this);

            Sprite outsideSprite = theme.OutsideColor;

            for (int i = bottomLimit.x; i <= topLimit.x; ++i) {
                for (int j = bottomLimit.y; j <= topLimit.y; ++j) {
                    // Only tiles outside the grid get a wall; tiles inside the grid show the floor
                    // mesh.
                    if (i < 0 || j < 0 || i >= GridWidth || j >= GridHeight) {
                        Vector2 position = TilePositionToWorldPosition(i, j);
                        GameObject wall = Instantiate(FakeBackgroundWallPrefab, position, Quaternion.identity) as GameObject;
                        // Scaled to one tile, since the prefab is placed in world units at a tile
                        // center.
                        wall.transform.localScale = new Vector2(blockWidth, blockHeight);
                        wall.GetComponent<SpriteRenderer>().sprite = outsideSprite;
                        outsideWalls.Add(wall);
                    }
                }
            }

            // Without the number text, the load is still complete; only the level number fade is
            // skipped.
            if (LevelNumberUiText == null)
            {
                Debug.LogError("LevelNumberUiText is null.");
                return;
            }
            // Both numbers are shown one-based.
            LevelNumberUiText.FadeInLevelNumber(selectedLevelIndex + 1, Globals.CurrentLevelPackIndex + 1);

        }
        else
        {
            Debug.LogError("Could not find any levels inside the resource folder to load.");
        }
    }

    /// <summary>
    /// Maps each prefab's level character to its GameObject; a prefab with an empty LevelChar is
    /// logged and filed under '-', and when a character repeats, the first prefab keeps it and the
    /// clash is logged.
    /// </summary>
    private void populateTileDictionary()
    {
        TileDictionary = new Dictionary<char, GameObject>();
        foreach (Block block in AllBlockPrefabs)
        {
            GameObject obj = block.gameObject;
            string levelChar = block.LevelChar;

            char c = '-';
            if (levelChar.Length == 0) {
                Debug.LogError("No level char given for this prefab: " + obj.ToString());
            } else {
                c = levelChar[0];
            }

            if (TileDictionary.ContainsKey(c)) {
                Debug.LogError(string.Format("Level char '{0}' not unique! Used in {1} and {2}", c, obj, TileDictionary[c]));
            } else {
                TileDictionary.Add(c, obj);
            }
        }
    }

    /// <summary>
    /// Adds up Count over every live LintBlock found by tag and skips dead ones, so two live lints
    /// counting 1 and 2 give 3.
    /// </summary>
    private int GetDirtCount()
    {
        int dirtCount = 0;
        
        List<LintBlock> lintBlocks = Utilities.SafeFindObjectsWithTag<LintBlock>("LintBlock");
        foreach (LintBlock lint in lintBlocks)
        {
            if (lint.Alive)
            {
                dirtCount += lint.Count;
            }
        }

        return dirtCount;
    }

    /// <summary>
    /// Kills and destroys every block on the grid and nulls every cell, keeping the array's
    /// dimensions.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < GridWidth; ++i) {
            for (int j = 0; j < GridHeight; ++j) {
                if (gridArray[i, j] == null) {
                    continue;
                }

                // Iterates over a copy so that Kill can change the cell's list without breaking
                // enumeration.
                List<Block> clonedList = new List<Block>(gridArray[i, j]);
                foreach (Block obj in clonedList) {
                    obj.Kill();
                    // DestroyImmediate removes the object right away rather than at the end of the
                    // frame, so the tag search in GetDirtCount later in the same load does not
                    // find the old level's lint.
                    DestroyImmediate(obj.gameObject);
                }
                gridArray[i, j] = null;
            }
        }
    }

    /// <summary>
    /// Empties the current grid first, because Clear() walks the old dimensions before the array is
    /// replaced.
    /// </summary>
    public void Clear(int width, int height)
    {
        Clear();
        gridArray = new List<Block>[width, height];
    }

    public bool IsFailed()
    {
        return isLevelFailed;
    }

    /// <summary>
    /// Undo is allowed when the level has failed, when a move in progress has already done
    /// something undoable, when a snapshot is pending and the stack is non-empty, or when the game
    /// is unpaused and the stack holds more than the starting state. For example, a fresh level has
    /// one snapshot and cannot be undone; after one finished move it has two and can.
    /// </summary>
    public bool CanUndo()
    {
        bool canBeUndone = waitingToSnapshot && snapshotStack != null && snapshotStack.Count > 0;
        bool moveCanBeUndone = isDoingMove && isMoveUndoable || canBeUndone;
        bool hasValidUndoableState = !isLevelPaused && snapshotStack != null && snapshotStack.Count > 1;
        return isLevelFailed || moveCanBeUndone || hasValidUndoableState;
    }

    /// <summary>
    /// Once the level is beaten, only a forced undo runs, such as the one chosen on the finish
    /// screen.
    /// </summary>
    public void UndoMove(bool forceUndo)
    {
        if (isLevelBeaten && !forceUndo)
        {
            return;
        }

        StartCoroutine(UndoMoveCoroutine());
    }

    /// <summary>
    /// Flashes the screen, swaps the grid back to a snapshot at the peak of the flash, then fades
    /// out and restarts the tick loop.
    /// </summary>
    private IEnumerator UndoMoveCoroutine()
    {
        // A different sound plays when at most two snapshots remain, meaning this undo returns to
        // the starting state.
        if (snapshotStack.Count > 2)
        {
            audioPlayer.PlaySound(audioPlayer.UndoButton);
        }
        else
        {
            audioPlayer.PlaySound(audioPlayer.UndoButtonLast);
        }

        float time = 0f;
        while (time < 0.08f)
        {
            flashingAlpha = Mathf.Lerp(0f, 0.3f, time / 0.08f);
            yield return null;
            time += Time.deltaTime;
        }
        flashingAlpha = 0.3f;

        // Pops only when the top snapshot is the current settled state. During a move or after a
        // failure, the top is still the state before that move, so reloading it without popping
        // undoes just that move. The starting state, with a count of 1, is never popped.
        if (snapshotStack.Count > 1 && !isDoingMove && !isLevelFailed)
        {
            snapshotStack.Pop();
        }

        // Reloads the snapshot that is now on top.
        LoadSnapshot(snapshotStack.Peek());
        if (isLevelFailed)
        {
            yield return null;
        }

        time = 0f;
        while (time < 0.08f)
        {
            flashingAlpha = Mathf.Lerp(0.3f, 0f, time / 0.08f);
            yield return null;
            time += Time.deltaTime;
        }
        flashingAlpha = 0f;

        // Clearing isLevelFailed releases SwitchToGrayscaleCoroutine from its wait, and it then
        // restores the original materials and speeds.
        isLevelFailed = false;
        isDoingMove = false;
        SuggestTickInOneFrame();
        // Waits left by blocks destroyed during the reload are dropped so they cannot hold up the
        // next tick.
        waitingForBlocks.Clear();
        analyticsUndoCount++;
    }


    /// <summary>
    /// Reloads the current dropdown level from its file. When switching levels, all analytics
    /// counters start again; a plain restart counts as a reset and unlocks the restart achievement.
    /// </summary>
    public void Reset(bool isSwitchingLevels)
    {
        audioPlayer.StopAllLoopingSounds();
        Clear();
        InitializeGridFromDropdown();

        if (isSwitchingLevels) {
            // reset the counters!
            analyticsResetCount = 0;
            analyticsUndoCount = 0;
            analyticsDeathCount = 0;
        } else {
            ++analyticsResetCount;
            AchievementManager.Singleton.UnlockAchievement(DBSAchievement.RestartLevel);
        }
    }

    /// <summary>
    /// Returns the tick loop, drag input and level flags to idle; it is called between Clear and
    /// PopulateGrid while a level loads.
    /// </summary>
    private void ResetState()
    {
        waitingForBlocks.Clear();
        isProcessingTick = false;
        isDoingMove = false;
        shouldTickNextUpdate = false;
        needsToStart.Clear();
        waitingToSnapshot = false;

        draggingBlock = null;
        lastDraggingDirection = Direction.None;
        clicked = false;

        isLevelFailed = false;
        isLevelBeaten = false;
        isLevelPaused = false;
    }

    /// <summary>
    /// Each frame handles, in this order: a level change, a pending snapshot, back and menu keys,
    /// the tick or end of a move, and then input.
    /// </summary>
    private void Update()
    {
        // Any change of the combo box index, whether from the dropdown, the keyboard or the finish
        // screen, reloads the level and skips the rest of the frame.
        if (comboBoxControl.SelectedItemIndex != selectedLevelIndex)
        {
            selectedLevelIndex = comboBoxControl.SelectedItemIndex;
            bool isSwitchingLevels = true;
            Reset(isSwitchingLevels);
            return;
        }

        // While the level is beaten or paused, no snapshots, ticks or input are processed.
        if (isLevelBeaten || isLevelPaused)
        {
            return;
        }

        // The snapshot waits until every block created by the last population or tick has called
        // RegisterStart.
        if (waitingToSnapshot && needsToStart.Count == 0)
        {
            PushSnapshot();
            // After each snapshot, the eaten count of every block tagged ItalyBlock or
            // FamiliarBlock is reset.
            var ItalyBlocks = Utilities.SafeFindObjectsWithTag<MovableBlock>("ItalyBlock");
            foreach (MovableBlock ItalyBlock in ItalyBlocks)
            {
                ItalyBlock.ResetEatenCount();
            }
            var FamiliarBlocks = Utilities.SafeFindObjectsWithTag<MovableBlock>("FamiliarBlock");
            foreach (MovableBlock FamiliarBlock in FamiliarBlocks)
            {
                FamiliarBlock.ResetEatenCount();
            }
            waitingToSnapshot = false;
        }

        // The Android back key acts as the undo button, under the same CanUndo rule.
        if (Utilities.GetAndroidBack() && CanUndo()) {
            UndoMove(false);
        }

        if (Utilities.GetAndroidMenu()) {
            OpenPauseMenu();
        }

        // A requested tick runs only once no block is waiting; otherwise the request stays set and
        // is retried next frame. A move ends on the first frame with no tick pending and none in
        // progress.
        if (shouldTickNextUpdate && waitingForBlocks.Count == 0)
        {
            shouldTickNextUpdate = false;
            DoTick();
        }
        else if (isDoingMove && !isProcessingTick && !shouldTickNextUpdate)
        {
            isDoingMove = false;
            OnMoveEnd();
        }

        // Input is read last, so a swipe made this frame requests a tick that runs no sooner than
        // the next Update.
        GetInput();
    }

    /// <summary>
    /// One tick: collect an action from each block, drop or trim conflicting trees, then execute
    /// what is left.
    /// </summary>
    private void DoTick()
    {
        // isMoveUndoable is cleared only on the first tick of a move, so an undoable action in any
        // tick of a multi-tick move keeps the whole move undoable.
        if (!isDoingMove) {
            isMoveUndoable = false;
        }

        isProcessingTick = true;
        isDoingMove = true;
        actions.Clear();

        CollectActions();
        ResolveActionTrees();
        DoActions();

        isProcessingTick = false;
    }

    /// <summary>
    /// Walks the grid column by column (x, then y) and asks each live block for its action; null
    /// means no action. That scan order sets each tree's index, and earlier trees claim their
    /// actors first during resolution.
    /// </summary>
    private void CollectActions()
    {
        List<Block>[,] grid = gridArray;
        int gridWidth = grid.GetLength(0);
        int gridHeight = grid.GetLength(1);
        for (int x = 0; x < gridWidth; ++x) {
            for (int y = 0; y < gridHeight; ++y) {
                List<Block> tile = grid[x, y];

                // Iterates over a copy so the cell's list can change while blocks build their
                // actions.
                List<Block> clonedList = new List<Block>(tile);
                foreach (Block block in clonedList) {
                    if (!block.Alive) {
                        continue;
                    }

                    // An exception from one block is logged and only that block's action is lost;
                    // the rest of the tick goes on.
                    try {
                        Action action = block.GeneralContract();
                        if (action != null) {
                            actions.Add(action);
                        }
                    } catch (Exception ex) {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        if (PrintActionTrees) {
            if (actions.Count == 0) {
                Debug.Log("=================== No Actions ===================");
            } else {
                Debug.Log("=================== CollectActions ===================");
                foreach (Action action in actions) {
                    Debug.Log(action.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Records which action currently claims an actor, and the index of the top-level tree that
    /// action belongs to.
    /// </summary>
    private struct ActionTreeRef
    {
        public Action Action;
        public int TreeIndex;

        public ActionTreeRef(Action action, int treeIndex)
        {
            Action = action;
            TreeIndex = treeIndex;
        }
    }

    /// <summary>
    /// Treats each top-level action and its children as a tree indexed by its position in actions.
    /// Trees are walked in order while a map from actor to claiming action is kept, discard flags
    /// are set by conflicts, and flagged trees are removed at the end.
    /// </summary>
    private void ResolveActionTrees()
    {
        conflictDetected = false;
        Dictionary<Block, ActionTreeRef> mapping = new Dictionary<Block, ActionTreeRef>();
        bool[] discardFlags = new bool[actions.Count];
        for (int i = 0; i < discardFlags.Length; ++i) {
            discardFlags[i] = false;
        }

        // A tree already discarded by an earlier conflict is skipped, so its actors never claim
        // map entries.
        for (int i = 0; i < actions.Count; ++i) {
            if (discardFlags[i]) {
                continue;
            }
            RecursiveResolveHelper(actions[i], mapping, discardFlags, i);
        }

        // Removal is deferred until every tree has been walked, so the discard flags stay aligned
        // with the indices in actions during resolution.
        List<Action> killedActions = new List<Action>();
        for (int i = 0; i < discardFlags.Length; ++i) {
            if (discardFlags[i]) {
                killedActions.Add(actions[i]);
            }
        }
        foreach (Action action in killedActions) {
            actions.Remove(action);
        }

        if (PrintActionTrees && conflictDetected) {
            Debug.Log("=================== ResolveActionTrees ===================");
            foreach (Action action in actions) {
                Debug.Log(action.ToString());
            }
        }
    }

    /// <summary>
    /// Claims the actor of this action and then recurses into its children, all under the same tree
    /// index. It returns false once this tree is discarded, which stops the walk of the remaining
    /// children.
    /// </summary>
    private bool RecursiveResolveHelper(Action action, Dictionary<Block, ActionTreeRef> map, bool[] discard, int index)
    {
        Block actor = action.Actor;
        bool conflict = map.ContainsKey(actor);
        if (conflict) {
            ActionTreeRef treeRef = map[actor];
            int conflictingTreeIndex = treeRef.TreeIndex;
            Action conflictingAction = treeRef.Action;

            // Two actions in the same tree touching the same actor are logged, and the existing
            // claim is left in place.
            if (index != conflictingTreeIndex) {
                bool update = true;
                // When the claiming tree has already been discarded, no resolution is needed, and
                // this action simply takes over the actor.
                if (!discard[conflictingTreeIndex]) {
                    conflictDetected = true;
                    // Resolve receives the new action on the left and the earlier claim on the
                    // right. KEEP_LEFT drops the earlier tree, and KEEP_RIGHT drops this one.
                    // KEEP_ALL keeps both, and CLIP_RIGHT clips the earlier action; after either,
                    // this action takes over the entry. CLIP_LEFT clips this action and leaves the
                    // entry with the earlier one. INVALID, MERGE and anything else drop both
                    // trees. For example, if tree 0 moves block A and tree 2 also moves A, then
                    // KEEP_RIGHT discards tree 2.
                    Action.Resolution resolve = Action.Resolve(action, conflictingAction);
                    switch (resolve) {
                    case Action.Resolution.KEEP_LEFT:
                        discard[conflictingTreeIndex] = true; // update map
                        break;
                    case Action.Resolution.KEEP_RIGHT:
                        discard[index] = true; // do nothing
                        update = false;
                        return false;
                    case Action.Resolution.KEEP_ALL:
                        // no changes required
                        break;
                    case Action.Resolution.CLIP_LEFT:
                        action.Clip();
                        update = false;
                        break;
                    case Action.Resolution.CLIP_RIGHT:
                        conflictingAction.Clip();
                        break;
                    case Action.Resolution.INVALID:
                    case Action.Resolution.MERGE:
                    default:
                        discard[index] = true;
                        discard[conflictingTreeIndex] = true;
                        update = false;
                        return false;
                    }
                }
                // Replaces the existing entry so that later conflicts on this actor are resolved
                // against this action.
                if (update) {
                    map.Remove(actor);
                    map.Add(actor, new ActionTreeRef(action, index));
                }
            } else {
                Debug.LogError(string.Format("Found action conflict in the same action tree. {0} and {1}", action, conflictingAction));
            }
        } else {
            map.Add(actor, new ActionTreeRef(action, index));
        }

        //need to iterate through each child of a CompositeAction and resolve
        //in the sameway that individual actions are resolved.
        foreach (var child in action.Children) {
            // When a child's resolution discards this tree, the walk stops and the discard is
            // passed back up to the caller.
            if (!RecursiveResolveHelper(child, map, discard, index)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs the surviving trees in collection order, each parent before its children.
    /// </summary>
    private void DoActions()
    {
        foreach (Action action in actions) {
            RecursiveActionExecution(action);
        }
    }

    /// <summary>
    /// Executes one action and then each of its children, depth first.
    /// </summary>
    private void RecursiveActionExecution(Action action)
    {
        // Any undoable action marks the move undoable, except a MOVE whose direction is None.
        if (action.IsUndoable) {
            if (action.Type == Action.ActionType.MOVE) {
                if (action.MoveDirection != Direction.None) {
                    isMoveUndoable = true;
                }
            } else {
                isMoveUndoable = true;
            }
        }

        // The undoable flag is set before DoAction runs, so a wait that DoAction registers cannot
        // end the move with the flag still unset.
        action.Actor.DoAction(action);

        //iterate through children of CompositeActions, if any.
        foreach (var child in action.Children) {
            RecursiveActionExecution(child);
        }
    }

    /// <summary>
    /// Called once when a move finishes; it requests a snapshot only for an undoable move, and
    /// Update takes it after all new blocks have started.
    /// </summary>
    private void OnMoveEnd()
    {
        //if the move is undoable, wait for things to complete, then snapshot
        waitingToSnapshot = isMoveUndoable;
        isMoveUndoable = false;
    }

    /// <summary>
    /// Called by a block before something that must finish before the next tick. Waits are counted
    /// per block, so two RegisterWait calls need two CompletedWait calls. It also requests a tick,
    /// so the loop resumes once all waits are done.
    /// </summary>
    public void RegisterWait(Block block)
    {
        shouldTickNextUpdate = true;
        int count;
        bool exists = waitingForBlocks.TryGetValue(block, out count);
        if (exists) {
            waitingForBlocks[block] = count + 1;
        } else {
            waitingForBlocks.Add(block, 1);
        }
    }

    /// <summary>
    /// Reverses one RegisterWait; when the count for a block reaches zero, its entry is removed. A
    /// block with no entry only logs a warning.
    /// </summary>
    public void CompletedWait(Block block)
    {
        int count;
        bool exists = waitingForBlocks.TryGetValue(block, out count);
        if (exists) {
            // A count of 1 or less removes the entry, so the dictionary never keeps a zero count.
            if (count <= 1) {
                waitingForBlocks.Remove(block);
            } else {
                waitingForBlocks[block] = count - 1;
            }
        } else {
            Debug.LogWarning("CompletedWait called for unknown block: " + block);
        }
    }

    /// <summary>
    /// Requests a tick; Update runs it on the first frame with no outstanding waits.
    /// </summary>
    public void SuggestTick()
    {
        shouldTickNextUpdate = true;
    }

    /// <summary>
    /// Delays the request by one frame, so blocks instantiated during this frame get an Update in
    /// which Unity can run their Start before the tick.
    /// </summary>
    private void SuggestTickInOneFrame() {
        StartCoroutine(SuggestTickInOneFrameCoroutine());
    }

    private IEnumerator SuggestTickInOneFrameCoroutine() {
        yield return null;
        SuggestTick();
    }

    /// <summary>
    /// Rebuilds the grid from block data in two passes. First, each cell is replaced by a new list
    /// that keeps only the non-serializable blocks, so they survive reloads with their state, while
    /// the serializable ones are destroyed. Then one new block is created for each BlockData and
    /// appended to its cell.
    /// </summary>
    public void PopulateGrid(HashSet<BlockData> dataSet)
    {
        for (int x = 0; x < GridWidth; ++x)
        {
            for (int y = 0; y < GridHeight; ++y)
            {
                List<Block> buffer = new List<Block>();

                // A null cell, as left by Clear, simply becomes an empty list.
                if (gridArray[x, y] != null)
                {
                    List<Block> cellBlocks = new List<Block>(gridArray[x, y]);
                    foreach (Block block in cellBlocks)
                    {
                        // this handles the killing of blocks that cannot be
                        // killed if you reset the grid. we keep those blocks
                        // around to keep their unique dynamic state, kind of.
                        if (block.IsSerializable)
                        {
                            block.Kill();
                            DestroyImmediate(block.gameObject);
                        }
                        else
                        {
                            buffer.Add(block);
                        }
                    }
                }

                gridArray[x, y] = buffer;
            }
        }

        // Each data entry's Position must lie inside the grid, because it indexes the array
        // directly.
        foreach (BlockData data in dataSet)
        {
            var coord = data.Position;
            var go = Deserialize(data);
            gridArray[coord.x, coord.y].Add(go.GetComponent<Block>());
        }

        // Frees assets that were only used by the destroyed blocks.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Every block created through here must later call RegisterStart; until then, snapshots are
    /// held back.
    /// </summary>
    public GameObject InstantiateBlock(GameObject blockPrefab)
    {
        GameObject go = Instantiate(blockPrefab) as GameObject;
        Block block = go.GetComponent<Block>();
        // needsToStart is a set, so adding the same block twice still needs only one
        // RegisterStart.
        needsToStart.Add(block);
        return go;
    }

    public void RegisterStart(Block block)
    {
        needsToStart.Remove(block);
    }

    /// <summary>
    /// Looks up the prefab by the data's level character, clones it and lets the block restore
    /// itself from the data. An unknown character logs an error and returns null.
    /// </summary>
    public GameObject Deserialize(BlockData data)
    {
        GameObject prefab = null;
        TileDictionary.TryGetValue(data.Name, out prefab);

        if (prefab == null) {
            Debug.LogError(string.Format("'{0}' is not a valid prefab name", data.Name));
            return null;
        }

        GameObject go = InstantiateBlock(prefab);
        Block block = go.GetComponent<Block>();
        block.Deserialize(data);
        block.PrefabClonedFrom = prefab;
        return go;
    }

    /// <summary>
    /// No snapshot is taken while the level is failed, so a failed state is never pushed onto the
    /// undo stack.
    /// </summary>
    private void PushSnapshot()
    {
        if (isLevelFailed) {
            return;
        }

        Snapshot snapshot = TakeSnapshot();
        snapshotStack.Push(snapshot);
    }

    /// <summary>
    /// Captures only blocks that are serializable and alive; blocks killed during a move are left
    /// out, so loading this snapshot does not bring them back.
    /// </summary>
    private Snapshot TakeSnapshot()
    {
        HashSet<BlockData> blockDataSet = new HashSet<BlockData>();
        List<Block>[,] grid = gridArray;
        int gridWidth = grid.GetLength(0);
        int gridHeight = grid.GetLength(1);
        for (int x = 0; x < gridWidth; ++x) {
            for (int y = 0; y < gridHeight; ++y) {
                List<Block> tile = grid[x, y];
                foreach (Block block in tile) {
                    if (block.IsSerializable && block.Alive) {
                        blockDataSet.Add(block.Serialize());
                    }
                }
            }
        }
        return new Snapshot(blockDataSet);
    }

    /// <summary>
    /// Stops looping sounds, rebuilds the serializable blocks from the snapshot, lays out and
    /// initializes every block again, and recounts the remaining dirt from the restored lint.
    /// </summary>
    private void LoadSnapshot(Snapshot snapshot)
    {
        audioPlayer.StopAllLoopingSounds();
        PopulateGrid(snapshot.DataSet);
        RefreshGridView(true);
        NumberOfDirtBlocksLeft = GetDirtCount();
    }

    public bool IsCollidableAt(IntVector2 coord)
    {
        return IsCollidableAt(coord, null);
    }

    /// <summary>
    /// True when any block on the tile other than exclude collides. The coordinate must be in
    /// bounds, because it indexes the grid array directly.
    /// </summary>
    public bool IsCollidableAt(IntVector2 coord, Block exclude)
    {
        var blocksAtCoord = GetBlockListCopyAt(coord);
        return blocksAtCoord.Any(block => (block != exclude) && block.Collides);
    }

    public bool IsMagnetBlockerAt(IntVector2 position)
    {
        List<Block> blockListAtCoord = GetBlockListCopyAt(position);
        foreach(Block block in blockListAtCoord) {
            if(block.StopsMagnets) {
                return true;
            }
        }
        return false;
    }

    public List<Block> GetBlockListCopyAt(IntVector2 position)
    {
        return GetBlockListCopyAt(position.x, position.y);
    }

    /// <summary>
    /// Returns a copy, so callers can move or remove blocks while they iterate over it.
    /// </summary>
    public List<Block> GetBlockListCopyAt(int x, int y)
    {
        return new List<Block>(gridArray[x, y]);
    }

    /// <summary>
    /// Collects the serializable blocks from every cell; each cell must hold a list, which is true
    /// after PopulateGrid.
    /// </summary>
    public List<Block> GetAllSerializableBlocks()
    {
        List<Block> result = new List<Block>();
        for (int x = 0; x < GridWidth; ++x) {
            for (int y = 0; y < GridHeight; ++y) {
                foreach (Block block in gridArray[x, y]) {
                    if (block.IsSerializable) {
                        result.Add(block);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Moves a block between cells and updates its CurrentPointTile. When the block is not found in
    /// the old cell, this is logged, and the block is still added to the new cell.
    /// </summary>
    public void MoveTile(Block block, IntVector2 oldPosition, IntVector2 newPosition)
    {
        bool wasRemoved = gridArray[oldPosition.x, oldPosition.y].Remove(block);
        if (!wasRemoved) {
            Debug.LogError("Did not successfully remove " + block + " from " + oldPosition);
        }
        gridArray[newPosition.x, newPosition.y].Add(block);
        block.CurrentPointTile = newPosition;
    }

    /// <summary>
    /// Both bounds are inclusive: valid x runs from 0 to GridWidth - 1, and valid y from 0 to
    /// GridHeight - 1.
    /// </summary>
    public bool IsValidPosition(IntVector2 position)
    {
        return position.x >= 0 &&
               position.x <= GridWidth - 1 &&
               position.y >= 0 &&
               position.y <= GridHeight - 1;
    }

    /// <summary>
    /// Logs a text dump of the grid by row, starting from y = 0: each tile's blocks are
    /// concatenated through ToString, and tiles are separated by commas.
    /// </summary>
    void PrintGrid()
    {
        string toProcess = @"[";
        for (int y = 0; y < GridHeight; ++y)
        {
            toProcess += @"[";
            for (int x = 0; x < GridWidth; ++x)
            {
                List<Block> tile = gridArray[x, y];
                foreach (Block block in tile)
                {
                    toProcess += block.ToString();
                }

                if (x < GridWidth - 1)
                {
                    toProcess += ", ";
                }
            }
            if (y < GridHeight - 1)
            {
                toProcess += "],\n";
            }
        }
        toProcess += @"]";

        Debug.Log(toProcess);
    }

    public int GridWidth
    {
        get { return gridArray.GetLength(0); }
    }

    public int GridHeight
    {
        get { return gridArray.GetLength(1); }
    }

    /// <summary>
    /// Fits the grid to the camera and repositions every block. If the screen is wider than (W - 1)
    /// / (H + 1), the tile size is set by height, leaving one tile of margin in total vertically.
    /// Otherwise, it is set by width so that W - 1 tiles span the screen, and the grid overflows by
    /// half a tile on each side.
    /// </summary>
    void RefreshGridView(bool initializeBlocks)
    {
        worldHeight = Camera.main.orthographicSize * 2f;
        worldWidth = worldHeight * Camera.main.aspect;

        //if it's wider than the grid...
        if ((worldWidth / worldHeight) > (GridWidth - 1f) / (GridHeight + 1f))
        {
            // For a 10 by 17.78 view and a 10x8 grid, 1.78 > 9 / 9, so tiles are 10 / 9 ≈ 1.11
            // units and the grid is about 8.9 units tall.
            blockHeight = worldHeight / (GridHeight + 1);
            blockWidth = blockHeight;
        }
        else
        {
            blockWidth = worldWidth / (GridWidth - 1f);
            blockHeight = blockWidth;
        }

        // Centers the grid on the camera position.
        GridBottomLeftWorld = new Vector2(Camera.main.transform.position.x - GridWidth * blockWidth / 2, Camera.main.transform.position.y - GridHeight * blockHeight / 2);

        transform.position = Vector2.zero;
        transform.localScale = new Vector2(blockWidth * GridWidth, blockHeight * GridHeight);

        for (int x = 0; x < GridWidth; ++x)
        {
            for (int y = 0; y < GridHeight; ++y)
            {
                foreach (Block block in gridArray[x, y])
                {
                    // Each block is placed at the center of its tile and scaled to one tile.
                    block.transform.position = GridBottomLeftWorld + new Vector2(blockWidth / 2f + x * blockWidth, blockHeight / 2f + y * blockHeight);
                    block.SetScale(new Vector2(blockWidth, blockHeight));
                    if(initializeBlocks)
                        block.Initialize(x, y);
                }
            }
        }
    }

    public Vector2 TilePositionToWorldPosition(IntVector2 tilePosition)
    {
        return TilePositionToWorldPosition(tilePosition.x, tilePosition.y);
    }

    /// <summary>
    /// Returns the center of a tile; with the bottom-left corner at (-5, -4) and tiles of 1 unit,
    /// tile (2, 3) maps to (-2.5, -0.5).
    /// </summary>
    public Vector2 TilePositionToWorldPosition(int x, int y)
    {
        Vector2 offset = GridBottomLeftWorld + new Vector2(blockWidth / 2, blockHeight / 2);
        return offset + new Vector2(x * blockWidth, y * blockHeight);
    }

    public IntVector2 WorldPositionToTilePosition(Vector2 worldPosition)
    {
        return WorldPositionToTilePosition(worldPosition.x, worldPosition.y);
    }

    /// <summary>
    /// The offset plus half a tile cancels out to the bottom-left corner. The result is divided by
    /// the tile size and cast to int, which truncates toward zero, so with a corner at (-5, -4), x
    /// = -2.5 gives 2.5 and then tile 2. A point less than one tile left of or below the grid also
    /// gives 0.
    /// </summary>
    public IntVector2 WorldPositionToTilePosition(float x, float y)
    {

        Vector2 offset = GridBottomLeftWorld + new Vector2(blockWidth / 2, blockHeight / 2);
        return new IntVector2((int)((x - offset.x - blockWidth / 2) / blockWidth), (int)((y - offset.y - blockHeight / 2) / blockHeight));
    }

    /// <summary>
    /// Edits the cell's list only; unlike MoveTile, it does not change the block's
    /// CurrentPointTile.
    /// </summary>
    public void RemoveBlockAt(IntVector2 position, Block block)
    {
        gridArray[position.x, position.y].Remove(block);
    }

    public void AddBlockAt(IntVector2 coord, Block block)
    {
        gridArray[coord.x, coord.y].Add(block);
    }

    /// <summary>
    /// Swaps the tiles of the single objects tagged FamiliarBlock and FamiliarBlockGhost, with
    /// cloud effects; if either is missing, it logs an error and does nothing.
    /// </summary>
    public void SwapFamiliarBlocks()
    {
        GameObject familiar = GameObject.FindGameObjectWithTag("FamiliarBlock");
        GameObject ghost = GameObject.FindGameObjectWithTag("FamiliarBlockGhost");
        if (familiar == null || ghost == null)
        {
            Debug.LogError(string.Format("There isn't both a familiar and ghost. Familiar? {0}. Ghost? {1}.", familiar != null ? "Yes" : "No", ghost != null ? "Yes" : "No"));
            return;
        }
        audioPlayer.PlaySound(audioPlayer.FamiliarSwapSound);
        
        // A foreground and a background cloud are placed at each of the two positions, four in
        // all, each scaled like the familiar.
        GameObject[] clouds = new GameObject[4];
        clouds[0] = Instantiate(TeleportPrefabForeground, familiar.transform.position, Quaternion.identity) as GameObject;
        clouds[1] = Instantiate(TeleportPrefabBackground, familiar.transform.position, Quaternion.identity) as GameObject;
        clouds[2] = Instantiate(TeleportPrefabForeground, ghost.transform.position, Quaternion.identity) as GameObject;
        clouds[3] = Instantiate(TeleportPrefabBackground, ghost.transform.position, Quaternion.identity) as GameObject;

        foreach (GameObject cloud in clouds)
        {
            cloud.transform.localScale = familiar.transform.localScale;
        }

        // Swipes are blocked until the coroutine has moved both blocks.
        allowSwipeInput = false;
        StartCoroutine(SwapFamiliarCoroutine(familiar, ghost));
    }

    /// <summary>
    /// Waits 0.2 s, fades both sprites out over 0.05 s, swaps their tiles while they are invisible,
    /// waits 0.1 s and fades them back in over 0.05 s. Both sprites use the normal sprite's RGB,
    /// with only the alpha changing.
    /// </summary>
    private IEnumerator SwapFamiliarCoroutine(GameObject normalObject, GameObject ghostObject)
    {
        float initialDelay = 0.2f;

        float fadeOutTime = 0.05f;
        float invisTime = 0.1f;
        float fadeInTime = 0.05f;

        float time = 0f;

        SpriteRenderer normalSprite = normalObject.GetComponent<SpriteRenderer>();
        SpriteRenderer ghostSprite = ghostObject.GetComponent<SpriteRenderer>();
        Color tempColor = normalSprite.color;

        // Both sprite colors are set from a copy of the normal sprite's color, so the ghost takes
        // on that RGB.
        yield return new WaitForSeconds(initialDelay);

        time = 0f;
        while (time < fadeOutTime)
        {
            time += Time.deltaTime;
            float alpha = Mathf.Lerp(1f, 0f, time / fadeOutTime);
            tempColor.a = alpha;
            normalSprite.color = tempColor;
            ghostSprite.color = tempColor;
            yield return null;
        }
        tempColor.a = 0f;
        normalSprite.color = tempColor;
        ghostSprite.color = tempColor;

        time = 0f;

        Block normalBlock = normalObject.GetComponent<Block>();
        Block ghostBlock = ghostObject.GetComponent<Block>();

        IntVector2 normalPosition = normalBlock.CurrentPointTile;
        IntVector2 ghostPosition = ghostBlock.CurrentPointTile;
        // Both positions are read before the first MoveTile, because that call changes the normal
        // block's CurrentPointTile.
        MoveTile(normalBlock, normalPosition, ghostPosition);
        MoveTile(ghostBlock, ghostPosition, normalPosition);
        // Passing false only repositions and rescales the blocks, without calling Initialize
        // again.
        RefreshGridView(false);
        SuggestTick();

        // Swipes are allowed again as soon as the swap is done, while the fade-in is still
        // running.
        allowSwipeInput = true;
        yield return new WaitForSeconds(invisTime);

        time = 0f;
        while (time < fadeInTime)
        {
            time += Time.deltaTime;
            float alpha = Mathf.Lerp(0f, 1f, time / fadeInTime);
            tempColor.a = alpha;
            normalSprite.color = tempColor;
            ghostSprite.color = tempColor;
            yield return null;
        }
        tempColor.a = 1f;
        normalSprite.color = tempColor;
        ghostSprite.color = tempColor;
    }

    /// <summary>
    /// Draws the optional level dropdown, then the fade overlay and the undo flash, both at
    /// FadeDepth.
    /// </summary>
    void OnGUI()
    {
        if (ShowLevelDropdown) {
            comboBoxControl.Show();
        }

        if (isFading)
        {
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);
            GUI.color = new Color(1f, 1f, 1f, fadeAlpha);
            GUI.depth = FadeDepth;
            GUI.DrawTexture(rect, FadeTexture);
        }

        // The flash is drawn only while UndoMoveCoroutine has its alpha above zero.
        if (flashingAlpha > 0f)
        {
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);
            GUI.color = new Color(1f, 1f, 1f, flashingAlpha);
            GUI.depth = FadeDepth;
            GUI.DrawTexture(rect, SnapshotFlashTexture);
        }
    }

    /// <summary>
    /// Picks a collection sound from the dirt still left and the amount collected now; with 3 left
    /// and 2 collected it plays Dirt12, and with 2 left and 2 collected it plays Dirt23. Any other
    /// pair logs an error.
    /// </summary>
    public void DecrementLint(int count)
    {
        if (NumberOfDirtBlocksLeft == 3 && count == 1) {
            audioPlayer.PlaySound(audioPlayer.Dirt1);
        } else if (NumberOfDirtBlocksLeft == 3 && count == 2) {
            audioPlayer.PlaySound(audioPlayer.Dirt12);
        } else if (NumberOfDirtBlocksLeft == 3 && count == 3) {
            audioPlayer.PlaySound(audioPlayer.Dirt123);
        } else if (NumberOfDirtBlocksLeft == 2 && count == 1) {
            audioPlayer.PlaySound(audioPlayer.Dirt2);
        } else if (NumberOfDirtBlocksLeft == 2 && count == 2) {
            audioPlayer.PlaySound(audioPlayer.Dirt23);
        } else if (NumberOfDirtBlocksLeft == 1 && count == 1) {
            audioPlayer.PlaySound(audioPlayer.Dirt3);
        } else {
            Debug.LogError("what happened here?");
        }

        // The count is subtracted even when no sound matched.
        NumberOfDirtBlocksLeft -= count;
    }

    public void FinishLevel()
    {
        StartCoroutine(FinishLevelCoroutine());
    }

    /// <summary>
    /// Stops every movable block, waits for the grid to settle, saves progress and achievements,
    /// sends analytics, and then runs the finish screen sequence.
    /// </summary>
    private IEnumerator FinishLevelCoroutine()
    {
        MovableBlock[] movableBlocks = FindObjectsOfType<MovableBlock>();
        foreach (MovableBlock movableBlock in movableBlocks)
        {
            if (movableBlock != null)
            {
                movableBlock.StopMoving();
            }
        }

        // Waits until no tick is pending and no block is waiting, so the final move has fully
        // played out.
        while (shouldTickNextUpdate || waitingForBlocks.Count > 0)
        {
            yield return null;
        }

        // Setting isLevelBeaten stops Update from ticking, snapshotting or reading input.
        isLevelBeaten = true;
        audioPlayer.StopAllLoopingSounds();

        if (NumberOfDirtBlocksLeft < 0)
        {
            Debug.LogError("dirt blocks left is " + NumberOfDirtBlocksLeft);
        }
        // Dust collected is the starting total minus what is left; a total of 3 with 1 left gives
        // 2.
        int dustCollected = numberOfDirtBlocksTotal - NumberOfDirtBlocksLeft;

        GameState.Singleton.SetProgressForLevel(Globals.CurrentLevelPackIndex, selectedLevelIndex, dustCollected);
        // The no-undo achievement needs a level index of 23 or more, zero undos and at least 3
        // dust.
        bool isLastLevelInPack = selectedLevelIndex >= 23;
        bool completedWithNoUndo = analyticsUndoCount <= 0;
        bool gotAll3 = dustCollected >= 3;
        if (isLastLevelInPack && completedWithNoUndo && gotAll3)
        {
            AchievementManager.Singleton.UnlockAchievement(DBSAchievement.LastLevelNoUndo);
        }
        AchievementManager.Singleton.UpdateCollectionAchievements();

        string safeName = Utilities.GASafe(CurrentLevelName);
        string finishEvent = string.Format("Levels:{0}:Finish", safeName);
        string movesEvent = string.Format("Levels:{0}:Moves", safeName);
        string undosEvent = string.Format("Levels:{0}:Undos", safeName);
        string resetsEvent = string.Format("Levels:{0}:Resets", safeName);
        string deathsEvent = string.Format("Levels:{0}:Deaths", safeName);
        string dirtCollectedEvent = string.Format("Levels:{0}:DirtCollected", safeName);
        string timeSecondsEvent = string.Format("Levels:{0}:TimeSeconds", safeName);
        TimeSpan timeSpan = DateTime.Now.Subtract(analyticsStartTime);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(finishEvent);
        // The Moves value is the number of snapshots, which includes the starting one.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(movesEvent, snapshotStack.Count);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(undosEvent, analyticsUndoCount);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(resetsEvent, analyticsResetCount);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(deathsEvent, analyticsDeathCount);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(dirtCollectedEvent, dustCollected);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(timeSecondsEvent, (float)timeSpan.TotalSeconds);
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
            GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete,
            Utilities.GASafe(LevelFolder),
            (selectedLevelIndex + 1).ToString(),
            dustCollected);

        // The same finish events are sent again, keyed by the pack-level number instead of the
        // level name.
        string numberedAnalyticsLevelName = GetAnalyticsLevelName();
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Levels:{0}:Finish", numberedAnalyticsLevelName));
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Levels:{0}:Moves", numberedAnalyticsLevelName), snapshotStack.Count);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Levels:{0}:Undos", numberedAnalyticsLevelName), analyticsUndoCount);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Levels:{0}:Resets", numberedAnalyticsLevelName), analyticsResetCount);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Levels:{0}:Deaths", numberedAnalyticsLevelName), analyticsDeathCount);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Levels:{0}:DirtCollected", numberedAnalyticsLevelName), dustCollected);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("Levels:{0}:TimeSeconds", numberedAnalyticsLevelName), (float)timeSpan.TotalSeconds);
        StartCoroutine(GoToNextLevel(dustCollected));
    }

    private string GetAnalyticsLevelName()
    {
        // Analytics level names use the zero-padded "pack-level" format,
        // e.g. 01-01, 05-02.
        string levelPack = (Globals.CurrentLevelPackIndex + 1).ToString("D2");
        string levelIndex = (selectedLevelIndex + 1).ToString("D2");
        return String.Format("{0}-{1}", levelPack, levelIndex);
    }

    /// <summary>
    /// Fades over 0.2 s, hides every renderer and shows the finish screen. It then fades back,
    /// plays the screen's animation and waits for a choice. Finally it fades again, shows the
    /// hidden renderers, applies the choice and fades out.
    /// </summary>
    private IEnumerator GoToNextLevel(int dustCollected)
    {
        float time = 0f;

        ResetInput();

        yield return new WaitForSeconds(0.5f);

        isFading = true;
        fadeAlpha = 0f;
        time = 0f;
        while (time < 0.2f)
        {
            fadeAlpha = Mathf.Lerp(0f, 1f, time / 0.2f);
            yield return null;
            time += Time.deltaTime;
        }
        fadeAlpha = 1f;

        // The finish screen is still inactive here, so FindObjectsOfType leaves out its renderers,
        // and only the level's renderers are hidden and later shown again.
        Renderer[] allRenderers = FindObjectsOfType<Renderer>();
        foreach(Renderer renderer in allRenderers) {
            renderer.enabled = false;
        }

        FinishLevelScreen.gameObject.SetActive(true);
        FinishLevelScreen.DustCollected = dustCollected;
        FinishLevelScreen.OfferPurchase = ShouldOfferPurchase();
        FinishLevelScreen.IsLastLevel = IsLastLevel();
        FinishLevelScreen.ResetMenu();

        yield return null; // wait for the object to get created, then animators to get created?
        yield return null;

        time = 0f;
        while (time < 0.2f) {
            fadeAlpha = Mathf.Lerp(1f, 0f, time / 0.2f);
            yield return null;
            time += Time.deltaTime;
        }
        fadeAlpha = 0f;

        yield return new WaitForSeconds(0.25f);
        FinishLevelScreen.PlayAnimation();
        while (FinishLevelScreen.CurrentChoice == FinishLevelScreenController.Choice.None) {
            yield return null;
        }

        time = 0f;
        while (time < 0.2f) {
            fadeAlpha = Mathf.Lerp(0f, 1f, time / 0.2f);
            yield return null;
            time += Time.deltaTime;
        }
        fadeAlpha = 1f;

        foreach(Renderer renderer in allRenderers) {
            renderer.enabled = true;
        }

        switch (FinishLevelScreen.CurrentChoice) {
        case FinishLevelScreenController.Choice.RestartLevel:
            Reset(false);
            break;
        case FinishLevelScreenController.Choice.UndoMove:
            UndoMove(true);
            break;
        // This only moves the combo box; the next Update sees the changed index and reloads as a
        // level switch.
        case FinishLevelScreenController.Choice.NextLevel:
            comboBoxControl.SwitchIndex(selectedLevelIndex + 1);
            break;
        default:
            Debug.LogError("Unknown choice: " + FinishLevelScreen.CurrentChoice);
            break;
        }
        FinishLevelScreen.gameObject.SetActive(false);

        time = 0f;
        while (time < 0.2f) {
            fadeAlpha = Mathf.Lerp(1f, 0f, time / 0.2f);
            yield return null;
            time += Time.deltaTime;
        }
        fadeAlpha = 0f;

        isLevelBeaten = false;
        isFading = false;
    }

    /// <summary>
    /// True when the current level is the last entry in the list; with 24 entries, index 23 is the
    /// last.
    /// </summary>
    private bool IsLastLevel()
    {
        return selectedLevelIndex + 1 >= levelSelectList.Length;
    }

    /// <summary>
    /// Never offers a purchase once the patron pack is owned. Otherwise it offers one only when the
    /// current pack index is 1 and Globals.CurrentLevelIndex is 3.
    /// </summary>
    private bool ShouldOfferPurchase()
    {
        if(IAPManager.Singleton.DoWeOwnPatronPack()) {
            Debug.Log("we own the paton entitlement, so not offering a purchase");
            return false;
        }
        // If the next level is part of a locked level pack, they need to purchase...
        bool isNextLevelPackLocked = (Globals.CurrentLevelPackIndex == 1);

        // ...right after they finish the specified level.
        bool isLastLevelPackLevel = Globals.CurrentLevelIndex == 3;
        
        // Both conditions must hold for the offer to appear.
        bool result = isNextLevelPackLocked && isLastLevelPackLevel;
        return result;
    }

    /// <summary>
    /// Handles only the first failure until undo clears isLevelFailed: it counts a death, stops
    /// looping sounds, starts the grayscale effect and calls OnLevelFail on every block.
    /// </summary>
    public void FailLevel()
    {
        if (!isLevelFailed)
        {
            analyticsDeathCount++;
            audioPlayer.StopAllLoopingSounds();
            isLevelFailed = true;
            // Failing while only the starting snapshot exists unlocks the HoleInOne achievement.
            if (snapshotStack.Count <= 1) {
                AchievementManager.Singleton.UnlockAchievement(DBSAchievement.HoleInOne);
            }
            StartCoroutine(SwitchToGrayscaleCoroutine());

            // Each cell is copied before iterating, so blocks can change the grid from inside
            // OnLevelFail.
            for (int x = 0; x < GridWidth; x++) {
                for (int y = 0; y < GridHeight; y++) {
                    var blocksAtCoord = GetBlockListCopyAt(x, y);

                    foreach(var block in blocksAtCoord) {
                        block.OnLevelFail();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Over 0.75 s, it turns the scene gray, slows animators, magnets and ghost blocks to a stop,
    /// grays the particles and fades the music pitch. It then holds that state until undo clears
    /// isLevelFailed and restores everything. Objects tagged FallSparkle are left out.
    /// </summary>
    private IEnumerator SwitchToGrayscaleCoroutine()
    {
        var whitelistSpriteTags = new HashSet<string>()
        {
            "FallSparkle",
        };
        var whitelistAnimatorTags = new HashSet<string>()
        {
            "FallSparkle",
        };

        SpriteRenderer[] allSpriteRenderers = FindObjectsOfType<SpriteRenderer>();
        ParticleSystem[] allParticleSystems = FindObjectsOfType<ParticleSystem>();
        Animator[] allAnimators = FindObjectsOfType<Animator>();
        MagnetBlock[] allMagnetBlocks = FindObjectsOfType<MagnetBlock>();
        List<FamiliarBlockGhost> ghostBlocks = Utilities.SafeFindObjectsWithTag<FamiliarBlockGhost>("FamiliarBlockGhost");

        // Leaves out renderers tagged FallSparkle; the query is lazy and runs again each time it
        // is enumerated.
        IEnumerable<SpriteRenderer> spriteRenderers = allSpriteRenderers.Where(x => x != null && !whitelistSpriteTags.Contains(x.tag));
        Material floorTileMaterial = GetComponent<MeshRenderer>().material;

        // With no sprite renderers, nothing is changed, and the coroutine ends after logging an
        // error.
        if (spriteRenderers == null || spriteRenderers.FirstOrDefault() == null)
        {
            Debug.LogError("There are no SpriteRenderers in the scene. Will not switch to grayscale.");
            yield break;
        }
        IEnumerable<Animator> animators = allAnimators.Where(x => x != null && !whitelistAnimatorTags.Contains(x.tag));

        // The original materials are stored before the swap, so they can be restored by renderer
        // later.
        Dictionary<SpriteRenderer, Material> defaultSpriteMaterials = spriteRenderers.ToDictionary(x => x, x => x.material);
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            // Materials whose name contains Monster keep their own material, but _EffectAmount is
            // still set on them.
            if (!spriteRenderer.material.name.Contains("Monster")) {
                spriteRenderer.material = GrayscaleMaterial;
            }
            spriteRenderer.material.SetFloat("_EffectAmount", 0f);
        }

        floorTileMaterial.SetFloat("_EffectAmount", 0f);

        foreach (Animator animator in animators)
        {
            animator.speed = 1f;
        }

        foreach (MagnetBlock magnet in allMagnetBlocks)
        {
            magnet.SetSlowdownAmount(0f, true);
        }

        foreach (FamiliarBlockGhost ghost in ghostBlocks)
        {
            ghost.TimeScale = 1f;
        }

        MusicManager.Singleton.SetPitch(1f);

        foreach (ParticleSystem particles in allParticleSystems)
        {
            particles.Pause();
        }

        // The first particle system's start color becomes the start color for every system, and
        // its gray version becomes the end color.
        Color particleStartColor = Color.black;
        Color particleEndColor = Color.black;
        if (allParticleSystems.Length > 0)
        {
            particleStartColor = allParticleSystems[0].startColor;
            particleEndColor = GetGrayscale(particleStartColor);
        }

        MusicManager.Singleton.FadePitch(1f, 0f, 1.5f);
        float time = 0f;
        // The loop stops early if an undo clears isLevelFailed partway through.
        while (isLevelFailed && time < 0.75f)
        {
            // At time 0.375 s the amount is 0.5, so sprites are half gray and animators run at
            // half speed.
            float effectAmount = time / 0.75f;
            foreach (SpriteRenderer spriteRenderer in spriteRenderers)
            {
                spriteRenderer.material.SetFloat("_EffectAmount", effectAmount);
            }
            floorTileMaterial.SetFloat("_EffectAmount", effectAmount);

            foreach (Animator animator in animators)
            {
                if (animator != null)
                {
                    animator.speed = 1f - effectAmount;
                }
            }

            foreach (MagnetBlock magnet in allMagnetBlocks)
            {
                magnet.SetSlowdownAmount(effectAmount, true);
            }

            foreach (FamiliarBlockGhost ghost in ghostBlocks)
            {
                ghost.TimeScale = 1f - effectAmount;
            }

            // Particles in paused systems are recolored one by one, because pausing freezes them.
            foreach (ParticleSystem particleSystem in allParticleSystems)
            {
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];
                particleSystem.GetParticles(particles);
                for (int i = 0; i < particles.Length; i++)
                {
                    ParticleSystem.Particle particle = particles[i];
                    particle.color = Color32.Lerp(particleStartColor, particleEndColor, effectAmount);
                    particles[i] = particle;
                }
                particleSystem.SetParticles(particles, particles.Length);
            }

            yield return null;
            time += Time.deltaTime;
        }

        // Holds the gray state until UndoMoveCoroutine clears isLevelFailed.
        while (isLevelFailed)
        {
            yield return null;
        }

        // Null checks skip renderers whose objects were destroyed when the undo rebuilt the grid.
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.material = defaultSpriteMaterials[spriteRenderer];
                spriteRenderer.material.SetFloat("_EffectAmount", 0f);
            }
        }
        floorTileMaterial.SetFloat("_EffectAmount", 0f);

        foreach (Animator animator in animators)
        {
            if (animator != null)
            {
                animator.speed = 1f;
            }
        }

        foreach (MagnetBlock magnet in allMagnetBlocks)
        {
            if (magnet != null)
            {
                magnet.SetSlowdownAmount(0f, true);
            }
        }

        foreach (FamiliarBlockGhost ghost in ghostBlocks)
        {
            ghost.TimeScale = 1f;
        }

        MusicManager.Singleton.SetPitch(1f);

        // Every particle is reset to the shared start color, and each surviving system plays
        // again.
        foreach (ParticleSystem particleSystem in allParticleSystems)
        {
            if (particleSystem == null)
            {
                continue;
            }

            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];
            particleSystem.GetParticles(particles);
            for (int i = 0; i < particles.Length; i++)
            {
                ParticleSystem.Particle particle = particles[i];
                particle.color = particleStartColor;
                particles[i] = particle;
            }
            particleSystem.SetParticles(particles, particles.Length);
            particleSystem.Play();
        }
    }

    /// <summary>
    /// Uses the plain average of the channels, so (0.9, 0.3, 0.3) becomes 0.5 gray and alpha is
    /// kept.
    /// </summary>
    private Color GetGrayscale(Color color)
    {
        float luminance = (color.r + color.g + color.b) / 3f;
        return new Color(luminance, luminance, luminance, color.a);
    }

    /// <summary>
    /// Drops any press or drag in progress, so a gesture started before the finish screen has no
    /// effect afterwards.
    /// </summary>
    private void ResetInput() {
        clicked = false;
        clickedPosition = Vector2.zero;
        draggingBlock = null;
        lastDraggingDirection = Direction.None;
    }

    /// <summary>
    /// True from a press outside the GUI buttons until release or a successful drag.
    /// </summary>
    private bool clicked;

    /// <summary>
    /// World point of the press; it moves to the current pointer each time a drag direction is
    /// detected.
    /// </summary>
    private Vector2 clickedPosition;

    /// <summary>
    /// Block that accepted the current drag; it stays null until some block's CanDrag returns true.
    /// </summary>
    private Block draggingBlock;
    private Direction lastDraggingDirection;

    /// <summary>
    /// A press records its world point. A release with no drag counts as a tap: the nearest block
    /// that accepts a tap requests a tick. While the button is held, moving 0.3 tiles picks a
    /// direction, and the nearest draggable block gets that drag state and a tick. Shift or Ctrl
    /// with the arrow keys steps through levels by 1 or 5.
    /// </summary>
    private void GetInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A press inside any of the GuiButtons rectangles is left to the UI and does not start
            // a gesture.
            bool clickedInAUiElement = false;
            foreach (var rectTransform in GuiButtons) {
                if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, null))
                {
                    clickedInAUiElement = true;
                    break;
                }
            }

            if (!clickedInAUiElement)
            {
                Vector2 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                clicked = true;
                clickedPosition = worldPoint;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            Vector2 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Measures the whole movement from the press point to the release point.
            Direction direction = GetDragDirection(worldPoint - clickedPosition);

            // A tap is ignored while the level is failed or a move is running.
            if (direction == Direction.None && draggingBlock == null)
            {
                if (!isLevelFailed && !isDoingMove) {
                    Block[] blocksNearClick = GetBlocksClosestTo(clickedPosition);
                    foreach (var block in blocksNearClick) {
                        if (block.CanTap())
                        {
                            SuggestTick();
                            break;
                        }
                    }
                }
            }

            clicked = false;
            draggingBlock = null;
            lastDraggingDirection = Direction.None;
        }

        // Dragging is blocked while the level is failed or during a familiar swap.
        if (clicked && !isLevelFailed && allowSwipeInput)
        {
            Vector2 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Direction direction = GetDragDirection(worldPoint - clickedPosition);
            if (direction != Direction.None)
            {
                // Resets the origin, so the next direction is measured from this point.
                clickedPosition = worldPoint;
                // No drag is applied while a move is running, or when the direction is the same as
                // the last one.
                if (!isDoingMove && direction != lastDraggingDirection) {
                    bool blockIsDraggable = false;
                    if (draggingBlock != null)
                    {
                        if (draggingBlock.CanDrag())
                        {
                            blockIsDraggable = true;
                            lastDraggingDirection = direction;
                        }
                    }
                    else
                    {
                        // Tries blocks from nearest to farthest, and the first one that can be
                        // dragged takes the gesture.
                        Block[] blocksNearDrag = GetBlocksClosestTo(clickedPosition);
                        foreach (var block in blocksNearDrag) {
                            if (block.CanDrag())
                            {
                                draggingBlock = block;
                                blockIsDraggable = true;
                                lastDraggingDirection = direction;
                                break;
                            }
                        }
                    }

                    // A successful drag ends the gesture, so another drag needs a new press.
                    if (blockIsDraggable) {
                        draggingBlock.SetDragState(direction);
                        SuggestTick();
                        draggingBlock = null;
                        lastDraggingDirection = Direction.None;
                        clicked = false;
                    }
                }
            }
        }

        // Keyboard level stepping: Shift moves by one level and Ctrl by five, through the combo
        // box.
        if(Input.GetKey(KeyCode.LeftShift)) {
            if(Input.GetKeyDown(KeyCode.RightArrow)) {
                comboBoxControl.SwitchIndex(selectedLevelIndex + 1);
            } else if(Input.GetKeyDown(KeyCode.LeftArrow)) {
                comboBoxControl.SwitchIndex(selectedLevelIndex - 1);
            }
        }
        else if (Input.GetKey(KeyCode.LeftControl))
        {
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                comboBoxControl.SwitchIndex(selectedLevelIndex + 5);
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                comboBoxControl.SwitchIndex(selectedLevelIndex - 5);
            }
        }
    }

    /// <summary>
    /// Measures the squared distance from the world point to every block on the grid and orders the
    /// results with sortDictionary, nearest first.
    /// </summary>
    private Block[] GetBlocksClosestTo(Vector2 worldCoord)
    {
        List<Block> blocks = new List<Block>();

        List<Block>[,] grid = gridArray;
        int gridWidth = grid.GetLength(0);
        int gridHeight = grid.GetLength(1);
        for (int x = 0; x < gridWidth; ++x) {
            for (int y = 0; y < gridHeight; ++y) {
                List<Block> tile = grid[x, y];
                blocks.AddRange(tile);
            }
        }

        // Squared distance is enough for ordering and avoids a square root.
        Dictionary<Block, float> distances = new Dictionary<Block, float>();
        foreach (Block block in blocks)
        {
            Vector2 worldPosition = block.transform.position;
            float distanceSquared = (worldPosition - worldCoord).sqrMagnitude;
            distances.Add(block, distanceSquared);
        }

        Dictionary<Block, float> sortedDictionary = sortDictionary(distances);
        return sortedDictionary.Keys.ToArray();
    }

    /// <summary>
    /// Sorts by distance, ascending. On ties, the block with the higher sorting layer ID comes
    /// first, then the one with the higher sorting order.
    /// </summary>
    private Dictionary<Block, float> sortDictionary(Dictionary<Block, float> members)
    {
        List<KeyValuePair<Block, float>> list = members.ToList();
        // The comparisons for the tiebreaks take the second pair before the first, so higher
        // values sort first.
        list.Sort(delegate (KeyValuePair<Block, float> firstPair, KeyValuePair<Block, float> secondPair) {
            int result = firstPair.Value.CompareTo(secondPair.Value);
            if (result == 0)
            {
                // Tiebreaker is layer order.
                result = secondPair.Key.renderer.sortingLayerID.CompareTo(firstPair.Key.renderer.sortingLayerID);
                if (result == 0)
                {
                    result = secondPair.Key.renderer.sortingOrder.CompareTo(firstPair.Key.renderer.sortingOrder);
                }
            }
            return result;
        });
        return list.ToDictionary(k => k.Key, v => v.Value);
    }

    /// <summary>
    /// A move counts as a drag once it reaches 0.3 tile widths on either axis. The horizontal axis
    /// is checked first, so with tiles of 1 unit, (0.2, -0.5) gives South and (0.4, 0.9) gives
    /// East.
    /// </summary>
    private Direction GetDragDirection(Vector2 vector)
    {
        float threshold = 0.3f * blockWidth;
        float absX = Mathf.Abs(vector.x);
        float absY = Mathf.Abs(vector.y);
        // Zero displacement on an axis that passes the threshold cannot happen, so the sign test
        // picks the side for that axis.
        if (absX >= threshold)
        {
            return vector.x >= 0 ? Direction.East : Direction.West;
        }
        else if (absY >= threshold)
        {
            return vector.y >= 0 ? Direction.North : Direction.South;
        }
        else
        {
            return Direction.None;
        }
    }

    public string CurrentLevelName
    {
        get { return levelSelectList[selectedLevelIndex].text; }
    }

    public void SetFloorTexture(Texture floorTexture)
    {
        floorMeshRenderer.material.mainTexture = floorTexture;
    }

    /// <summary>
    /// True when a live block with the given tag is on the tile; the coordinates must be in bounds.
    /// </summary>
    public bool IsTaggedBlockAt(int x, int y, string tag)
    {
        IntVector2 position = new IntVector2 { x = x, y = y };
        List<Block> blocksAtThisPosition = GetBlockListCopyAt(position);
        return blocksAtThisPosition.Any(
            block => block.tag == tag && block.Alive
        );
    }

    public void OpenPauseMenu()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        StartCoroutine(OpenPauseMenuCoroutine());
    }

    /// <summary>
    /// Captures the objects before pausing, then disables every block, stops animators, pauses
    /// particles and fully slows magnets while the menu is open. After a choice it closes the menu,
    /// waits 0.3 s, turns back on whatever still exists and applies the choice.
    /// </summary>
    private IEnumerator OpenPauseMenuCoroutine() {
        Block[] allBlocks = FindObjectsOfType<Block>();
        Animator[] allAnimators = FindObjectsOfType<Animator>();
        ParticleSystem[] allParticleSystems = FindObjectsOfType<ParticleSystem>();
        MagnetBlock[] allMagnetBlocks = FindObjectsOfType<MagnetBlock>();

        // The paused flag makes Update return early, and CanUndo stops counting the snapshot
        // history.
        isLevelPaused = true;

        PauseMenu.gameObject.SetActive(true);
        PauseMenu.ResetController();
        PauseMenu.OpenMenu();

        foreach (Block block in allBlocks) {
            block.SetEnabledIncludingTutorial(false);
        }
        foreach (Animator animator in allAnimators) {
            animator.enabled = false;
        }
        foreach (ParticleSystem particles in allParticleSystems) {
            particles.Pause();
        }
        foreach (MagnetBlock magnet in allMagnetBlocks) {
            magnet.SetSlowdownAmount(1f, false);
        }
        UndoButton.PauseEmphasis();

        // Waits for the pause menu to report a choice.
        while (PauseMenu.CurrentChoice == PauseMenuController.Choice.None) {
            yield return null;
        }

        PauseMenu.CloseMenu();
        yield return new WaitForSeconds(0.3f);

        // Null checks skip objects destroyed while the menu was open.
        foreach (Block block in allBlocks) {
            if (block != null) {
                block.SetEnabledIncludingTutorial(true);
            }
        }
        foreach (Animator animator in allAnimators) {
            if (animator != null) {
                animator.enabled = true;
            }
        }
        foreach (ParticleSystem particles in allParticleSystems) {
            if (particles != null) {
                particles.Play();
            }
        }
        foreach (MagnetBlock magnet in allMagnetBlocks) {
            magnet.SetSlowdownAmount(0f, false);
        }
        UndoButton.UnpauseEmphasis();

        // Resume needs nothing more; Restart reloads the level as a restart, and Menu loads the
        // Level_Select scene.
        if (PauseMenu.CurrentChoice == PauseMenuController.Choice.Resume) {
            // Nothing to be done.
        } else if (PauseMenu.CurrentChoice == PauseMenuController.Choice.Restart) {
             Reset(false);
        } else if (PauseMenu.CurrentChoice == PauseMenuController.Choice.Menu) {
            Globals.LoadNextScene("Level_Select");
        }

        PauseMenu.gameObject.SetActive(false);
        isLevelPaused = false;
    }

    /// <summary>
    /// Set to false by SwapFamiliarBlocks and back to true by the swap coroutine once the blocks
    /// have traded tiles.
    /// </summary>
    private bool allowSwipeInput = true;
}
