/*
 * Static shared values: fixed tag, layer and scene names, demo limits, link constants, and the
 * currently chosen pack and level, which live on across scene changes. SetCurrentPackIndex checks
 * the index against the pack folder list and then updates both the index and the folder.
 * LoadNextScene records the target scene name and then switches to the loading-screen scene.
 */
using UnityEngine;

public class Globals
{
    public const string DecorationDoorSpecialChar = "1";
    public const string DecorationWindowSpecialChar = "2";

    public const string URLFacebook = @"https://www.facebook.com/ExampleGamePage";
    public const string URLTwitter = @"https://twitter.com/ExampleGamePage";

    //For free demo, restrict user to play levels before index X
    public const int FreeDemoLastPackIndex = 1;
    public const int FreeDemoLastLevelIndex = 3;
    public const int FreeDemoLastRowIndex = 0;
    /// <summary>
    /// Null until SetCurrentPackIndex succeeds; after that it is always the LevelFolders entry for
    /// CurrentLevelPackIndex.
    /// </summary>
    public static string CurrentLevelPackFolder { get; private set;}
    /// <summary>
    /// SetCurrentPackIndex checks against this array's length, not GameState.TotalPacks; both are 4
    /// here.
    /// </summary>
    public static string[] LevelFolders = new[]
    {
        "Packs/First",
        "Packs/Monsters",
        "Packs/Magnets",
        "Packs/Ghosts"
    };

    public static int CurrentLevelIndex { get; private set;}
    public static int CurrentLevelPackIndex { get; private set; }

    public static void SetCurrentPackIndex(int packIndex)
    {
        if (packIndex < 0 || packIndex >= LevelFolders.Length)
        {
            Debug.LogError("Cannot set pack index: " + packIndex);
            return;
        }

        CurrentLevelPackIndex = packIndex;
        CurrentLevelPackFolder = LevelFolders[packIndex];
    }
    
    /// <summary>
    /// The level index is stored without a range check, even when the pack index was rejected; in
    /// that case the previous pack stays current.
    /// </summary>
    public static void SetCurrentLevelIndex(int packIndex, int levelIndex)
    {
        SetCurrentPackIndex(packIndex);
        CurrentLevelIndex = levelIndex;
    }

    public static string SceneToLoad { get; private set; }

    /// <summary>
    /// The loading scene is loaded by name, matching Scenes.Loading; SceneToLoad keeps the
    /// requested name after the switch.
    /// </summary>
    public static void LoadNextScene(string sceneName)
    {
        SceneToLoad = sceneName;
        Application.LoadLevel("loading-screen");
    }

    /// <summary>
    /// Values must match tag names defined in the Unity project; Broom maps to a tag with a
    /// different name.
    /// </summary>
    public class Tags
    {
        public const string DecorationBlock = "DecorationBlock";
        public const string WallBlock = "WallBlock";
        public const string ObstacleBlockVertical = "ObstacleBlockVertical";
        public const string ObstacleBlockHorizontal = "ObstacleBlockHorizontal";
        public const string AudioManager = "AudioManager";
        public const string Broom = "ItalyBlock";
        public const string EatingBlockShadow = "EatingBlockShadow";
        public const string MusicManager = "MusicManager";
        public const string DeathBlock = "DeathBlock";
        public const string DeathBlockFamiliar = "FamiliarDeathBlock";
        public const string FamiliarBlockNormal = "FamiliarBlock";
        public const string FamiliarBlockGhost = "FamiliarBlockGhost";
        public const string RugBlock = "RugBlock";
        public const string LintBlock = "LintBlock";
        public const string DirtBlock = "DirtBlock";
        public const string FallSparkle = "FallSparkle";
        public const string MainCamera = "MainCamera";
        public const string ToggleWall = "ToggleWallBlock";
    }

    public class Layers
    {
        /// <summary>
        /// Layer names exactly as set in the project's layer settings, spaces included.
        /// </summary>
        public const string SolidObjects = "Solid Objects";
        public const string FloorObjects = "Floor Objects";
    }

    public class Scenes
    {
        public const string MainGame = "main";
        public const string MainMenu = "main-menu";
        public const string LevelSelect = "Level_Select";
        /// <summary>
        /// Same name that LoadNextScene loads directly.
        /// </summary>
        public const string Loading = "loading-screen";
    }
}
