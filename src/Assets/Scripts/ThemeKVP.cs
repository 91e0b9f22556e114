// A struct, so that GridManager can read .Music from the default value Array.Find returns
// when no theme matches the level folder.
[System.Serializable]
public struct ThemeKVP
{
    public string FolderName;
    public LevelTheme ThemePrefab;
    /// <summary>
    /// In the default value all three fields are null.
    /// </summary>
    public SoundAndVolume Music;
}
