/*
 * Holds the player's saved progress and settings as one shared instance and stores it as XML in
 * Unity's persistent data folder. Load fills the instance once, from the file or from defaults
 * through Initialize. It must run before progress is read, because the level table stays null
 * until then. Progress is a pack-by-level table of dust counts, and pack unlocks, pack completion,
 * wallpapers and the skin unlock are all worked out from it. Level, achievement and
 * wallpaper-notice setters rewrite the whole file at once, while the skin, language and
 * seen-unlock setters leave saving to a later Save call.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class GameState
{
    /// <summary>
    /// File name under Application.persistentDataPath, used by both Save and Load.
    /// </summary>
    private const string fileName = "data.xml";

    public const int LevelsPerPack = 24;
    public const int TotalPacks = 4;
    public const int LevelsPerRow = 4;

    /// <summary>
    /// Assumes 3 dust per level: 24 × 3 = 72 is the pack total that IsLevelPackCompletePerfect
    /// compares against.
    /// </summary>
    public const int MaxBunniesPerPack = LevelsPerPack * 3;
    /// <summary>
    /// Dust needed per pack index, counted over all packs together: pack 1 needs 40, pack 3 needs
    /// 120.
    /// </summary>
    public const int BunniesRequiredForUnlock = 40;

    /// <summary>
    /// Outer list is indexed by pack and inner list by level; each entry is the best dust count
    /// reached on that level.
    /// </summary>
    public List<List<int>> _levelProgress;
    public HashSet<string> _unlockedAchievementIDs;

    public float SoundVolume;
    public float MusicVolume;
    public int BroomSkin;
    public string _language;
    public bool AuthenticateOnStart;

    /// <summary>
    /// Highest pack index whose unlock was already shown on that screen; _seenUnlocksWallpapers
    /// instead holds a count of wallpapers already announced.
    /// </summary>
    public int _seenUnlocksMainMenu;
    public int _seenUnlocksLevelSelect;
    public int _seenUnlocksWallpapers;
    public bool _seenUnlockSkin;

    /// <summary>
    /// Private, so XmlSerializer leaves it out of the file; it makes Load do its work only once per
    /// instance.
    /// </summary>
    private bool hasLoaded;

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor to build the temporary instance
    /// that Load reads into.
    /// </summary>
    public GameState()
    {
    }

    static GameState _singleton = null;
    /// <summary>
    /// Created on first access without loading anything; call Load on it before using progress.
    /// </summary>
    public static GameState Singleton
    {
        get
        {
            if (_singleton == null)
            {
                _singleton = new GameState();
            }

            return _singleton;
        }
    }

    /// <summary>
    /// Builds the tables only when they are null, so existing progress and achievements survive,
    /// but always resets volumes, skin, language and seen-unlock markers to defaults.
    /// </summary>
    void Initialize()
    {
        if (_levelProgress == null)
        {
            _levelProgress = new List<List<int>>();
            for (var i = 0; i < TotalPacks; i++)
            {
                _levelProgress.Add(new List<int>());

                for (var j = 0; j < LevelsPerPack; j++)
                {
                    _levelProgress[i].Add(0);
                }
            }
        }

        SoundVolume = 1.0f;
        MusicVolume = 1.0f;
        BroomSkin = 0;
        _language = LocalizationManager.GetDefaultLanguage().ToString();
        AuthenticateOnStart = true;

        _seenUnlocksMainMenu = 0;
        _seenUnlocksLevelSelect = 0;
        _seenUnlocksWallpapers = 0;
        _seenUnlockSkin = false;

        if (_unlockedAchievementIDs == null)
        {
            _unlockedAchievementIDs = new HashSet<string>();
        }
    }

    public void Save()
    {
        var serializer = new XmlSerializer(typeof(GameState));

        var path = Path.Combine(Application.persistentDataPath, fileName);

        // FileMode.Create truncates an existing file, so each save replaces the whole file.
        using (var stream = new FileStream(path, FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
    }

    public void Load()
    {
        // The flag is set before the file is read, so even a failed read is not retried on a later
        // call.
        if (hasLoaded)
        {
            return;
        }

        hasLoaded = true;

        var path = Path.Combine(Application.persistentDataPath, fileName);

        Debug.Log(path);
        if (!File.Exists(path))
        {
            Initialize();
            return;
        }

        var serializer = new XmlSerializer(typeof(GameState));

        GameState loadedState;
        try
        {
            // The reader is built with no XmlResolver, so it does not fetch external resources
            // that the file refers to.
            using (var stream = new FileStream(path, FileMode.Open))
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null }))
            {
                loadedState = serializer.Deserialize(reader) as GameState;
            }
        }
        catch (System.InvalidOperationException)
        {
            //a save cut off while it was written reads as no save
            Initialize();
            return;
        }

        //copy the loaded level stuff
        _levelProgress = loadedState._levelProgress;
        // Fields are copied onto this instance instead of swapping the singleton, so code already
        // holding Singleton sees the loaded values.
        _unlockedAchievementIDs = loadedState._unlockedAchievementIDs;
        SoundVolume = loadedState.SoundVolume;
        MusicVolume = loadedState.MusicVolume;
        BroomSkin = loadedState.BroomSkin;
        _language = loadedState._language;
        AuthenticateOnStart = loadedState.AuthenticateOnStart;

        _seenUnlocksMainMenu = loadedState._seenUnlocksMainMenu;
        _seenUnlocksLevelSelect = loadedState._seenUnlocksLevelSelect;
        _seenUnlocksWallpapers = loadedState._seenUnlocksWallpapers;
        _seenUnlockSkin = loadedState._seenUnlockSkin;
    }

    /// <summary>
    /// Gives pack 0 a perfect 72 and packs 1–3 nothing, then 3 dust on the first two levels of pack
    /// 1, for a total of 78: packs 0 and 1 unlock, but pack 2 (needs 80) does not. Each force-set
    /// call saves the file.
    /// </summary>
    void LoadInEditor()
    {
        Initialize();

        //Debug code for going through levels quickly in the editor
        for (int i = 0; i < LevelsPerPack; i++)
        {
            Singleton._DebugForceSetLevelProgress(0, i, 3);
            Singleton._DebugForceSetLevelProgress(1, i, 0);
            Singleton._DebugForceSetLevelProgress(2, i, 0);
            Singleton._DebugForceSetLevelProgress(3, i, 0);
        }

        Singleton._DebugForceSetLevelProgress(1, 0, 3);
        Singleton._DebugForceSetLevelProgress(1, 1, 3);
    }

    /// <summary>
    /// Sets every level of every pack to 3, for 288 dust in all, so every pack unlocks and every
    /// pack is perfect; each call also saves.
    /// </summary>
    void LoadInWebplayer()
    {
        Initialize();

        for (var i = 0; i < TotalPacks; i++)
        {
            for (var j = 0; j < LevelsPerPack; j++)
            {
                SetProgressForLevel(i,j,3);
            }
        }
    }
    
    /// <summary>
    /// Keeps the best result: stored 2 then 1 stays 2, stored 1 then 3 becomes 3. An out-of-range
    /// pack or a level past the pack size is logged with 1-based numbers and ignored without
    /// saving.
    /// </summary>
    public void SetProgressForLevel(int pack, int level, int numberCollected)
    {
        if (level >= LevelsPerPack)
        {
            Debug.LogError(string.Format("Trying to save progress for level {0}-{1} when we should only have {2} per pack.",
                pack+1,
                level+1,
                LevelsPerPack));
            return;
        }

        if (pack < 0 || pack >= _levelProgress.Count)
        {
            Debug.LogError(string.Format("Trying to save progress for level {0}-{1} when pack should be between 1-{2}",
                pack+1,
                level+1,
                _levelProgress.Count));
            return;
        }

        _levelProgress[pack][level] = Mathf.Max(_levelProgress[pack][level], numberCollected);

        Save();
    }

    public int GetDustProgressForLevel(int pack, int level)
    {
        return _levelProgress[pack][level];
    }

    /// <summary>
    /// Sums the level entries of one pack; an out-of-range pack throws from the list indexer.
    /// </summary>
    public int GetDustProgressForPack(int pack)
    {
        var result = 0;
        for (var i = 0; i < LevelsPerPack; i++)
        {
            result += _levelProgress[pack][i];
        }

        return result;
    }

    public int GetTotalDustProgress()
    {
        var result = 0;
        for (var i = 0; i < TotalPacks; i++)
        {
            result += GetDustProgressForPack(i);
        }

        return result;
    }

    /// <summary>
    /// Overwrites the entry even with a lower value, unlike SetProgressForLevel, and saves at once.
    /// </summary>
    public void _DebugForceSetLevelProgress(int pack, int level, int numberCollected)
    {
        _levelProgress[pack][level] = numberCollected;
        Save();
    }

    public void SetSkinState(Skin skin)
    {
        BroomSkin = (int)skin;
    }

    public Skin GetSkinState()
    {
        return (Skin)BroomSkin;
    }

    /// <summary>
    /// A pack counts as complete when every level has at least 1 dust, not only when it is perfect.
    /// </summary>
    public bool IsLevelPackComplete(int packIndex)
    {
        for (var i = 0; i < LevelsPerPack; i++)
        {
            if (GetDustProgressForLevel(packIndex, i) < 1)
            {
                return false;
            }
        }

        return true;
    }

    public bool IsLevelPackCompletePerfect(int packIndex)
    {
        return GetDustProgressForPack(packIndex) == MaxBunniesPerPack;
    }

    public void UnlockAchievement(DBSAchievement achievement)
    {
        _unlockedAchievementIDs.Add(achievement.ID);
        Save();
    }

    public bool IsAchievementUnlocked( DBSAchievement achievement )
    {
        return _unlockedAchievementIDs.Contains(achievement.ID);
    }

    public DBSLanguage GetLanguage()
    {
        return DBSLanguage.Parse(_language);
    }

    public void SetLanguage(DBSLanguage lang)
    {
        _language = lang.ToString();
    }

    /// <summary>
    /// True when the stored index is at or above packIndex, so with the default 0 pack 0 counts as
    /// seen; marking pack 2 also covers packs 0 and 1.
    /// </summary>
    public bool SeenThisUnlockMainMenu(int packIndex)
    {
        return _seenUnlocksMainMenu >= packIndex;
    }

    /// <summary>
    /// Mathf.Max keeps the marker from moving back.
    /// </summary>
    public void MarkSeenUnlockMainMenu(int packIndex)
    {
        _seenUnlocksMainMenu = Mathf.Max(packIndex, _seenUnlocksMainMenu);
    }

    public bool SeenThisUnlockLevelSelect(int packIndex)
    {
        return _seenUnlocksLevelSelect >= packIndex;
    }

    public void MarkSeenUnlockLevelSelect(int packIndex)
    {
        _seenUnlocksLevelSelect = Mathf.Max(packIndex, _seenUnlocksLevelSelect);
    }

    /// <summary>
    /// Compares total dust across all packs, not per pack: with 85 dust in total, pack 2 (needs 80)
    /// unlocks and pack 3 (needs 120) does not.
    /// </summary>
    public bool ShouldPackBeUnlocked (int packIndex)
    {
        if (packIndex == 0)
        {
            return true;
        }

        var dustNeeded = BunniesRequiredForUnlock * packIndex;
        var dustSwept = Singleton.GetTotalDustProgress();
        return dustSwept >= dustNeeded;
    }

    /// <summary>
    /// Nulls the tables so Initialize rebuilds them empty; nothing is saved here, so the file keeps
    /// the old data until the next save.
    /// </summary>
    public void _DebugResetAll()
    {
        _levelProgress = null;
        _unlockedAchievementIDs = null;
        Initialize();
    }

    /// <summary>
    /// Indices 0–3 unlock when that pack is complete, and 4–7 when pack (index − 4) is perfect;
    /// wallpaper 5 needs pack 1 at 72.
    /// </summary>
    public bool IsWallpaperUnlocked(int wallpaperIndex)
    {
        if (wallpaperIndex < TotalPacks)
        {
            return IsLevelPackComplete(wallpaperIndex);
        }

        return IsLevelPackCompletePerfect(wallpaperIndex - TotalPacks);
    }

    private int NumberOfWallpapersUnlocked()
    {
        var result = 0;
        for (var i = 0; i < TotalPacks*2; i++)
        {
            if (IsWallpaperUnlocked(i))
            {
                result++;
            }
        }

        return result;

    }

    /// <summary>
    /// Any one perfect pack unlocks the skin.
    /// </summary>
    public bool IsSkinUnlocked()
    {
        for (var i = 0; i < TotalPacks; i++)
        {
            if (IsLevelPackCompletePerfect(i))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the skin notice once and saves the seen flag. It then shows the wallpaper notice only
    /// if more wallpapers are unlocked than already announced. If both are due, the wallpaper
    /// notice waits for the skin popup's OnClose.
    /// </summary>
    public void ShowUnlockNotificationsIfNecessary()
    {
        GenericTextBoxController skinUnlockPopup = null;
        if (!_seenUnlockSkin && IsSkinUnlocked())
        {
            var skinText = LocalizationManager.GetString(DBSString.SkinUnlockNotification);
            skinUnlockPopup = GenericTextBoxController.PopUpTextBox(skinText);
            _seenUnlockSkin = true;

            //for some reason the user may miss both unlocks, in which case when they show they 
            //first pop up the skin unlock notification, then the wallpaper notification after
            //that has closed
        }

        Save();

        var wallpapersUnlocked = NumberOfWallpapersUnlocked();
        if (wallpapersUnlocked > _seenUnlocksWallpapers)
        {
            if (skinUnlockPopup != null)
            {
                skinUnlockPopup.OnClose.AddListener(ShowWallpaperPopup);
            }
            else
            {
                ShowWallpaperPopup();
            }

        }
    }

    /// <summary>
    /// Counts again when shown, since with chaining it may run after the skin popup closes. With 3
    /// unlocked and 1 seen, the text is formatted with 2, and the seen count becomes 3 and is
    /// saved.
    /// </summary>
    private void ShowWallpaperPopup()
    {
        var wallpapersUnlocked = NumberOfWallpapersUnlocked();
        var numNewWallpapersUnlocked = wallpapersUnlocked - _seenUnlocksWallpapers;

        var wallpaperText = LocalizationManager.GetString(DBSString.WallpaperUnlockNotification);
        wallpaperText = string.Format(wallpaperText, numNewWallpapersUnlocked);

        GenericTextBoxController.PopUpTextBox(wallpaperText);
        _seenUnlocksWallpapers = wallpapersUnlocked;
        Save();        
    }
}
