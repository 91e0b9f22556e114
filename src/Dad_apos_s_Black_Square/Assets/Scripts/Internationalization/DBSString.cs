/*
 * Names each translatable text by its key for DBSLanguage lookups. Building one checks that
 * English defines the key and logs an error if not. The static fields are built when the class is
 * first used, so English text is loaded then and every key below is checked at once.
 */
using UnityEngine;

public class DBSString {
    public DBSString(string key) {
        Key = key;
        // Only English is checked here, and a missing key is logged but still kept.
        if (! DBSLanguage.English.ContainsKey(key)) {
            Debug.LogError("Can't find English key: " + key);
        }
    }

    /// <summary>
    /// Keys for the main menu titles and buttons and for closing or continuing generic text boxes;
    /// each field's key matches its name.
    /// </summary>
    public static DBSString MainMenuOptionsTitle = new DBSString("MainMenuOptionsTitle");
    public static DBSString MainMenuCreditsTitle = new DBSString("MainMenuCreditsTitle");
    public static DBSString MainMenuLegalStuffButton = new DBSString("MainMenuLegalStuffButton");
    public static DBSString GenericTextBoxClose = new DBSString("GenericTextBoxClose");
    public static DBSString GenericTextBoxContinue = new DBSString("GenericTextBoxContinue");

    /// <summary>
    /// Keys for the options screen labels.
    /// </summary>
    public static DBSString OptionsVolume = new DBSString("OptionsVolume");
    public static DBSString OptionsSkin = new DBSString("OptionsSkin");
    public static DBSString OptionsWallpapers = new DBSString("OptionsWallpapers");
    public static DBSString OptionsLanguage = new DBSString("OptionsLanguage");

    public static DBSString Loading = new DBSString("Loading");
    public static DBSString ComingSoon = new DBSString("ComingSoon");

    public static DBSString FollowFacebook = new DBSString("FollowFacebook");

    /// <summary>
    /// Keys for text shown when a level ends.
    /// </summary>
    public static DBSString LevelFinishGoodJob = new DBSString("LevelFinishGoodJob");
    public static DBSString LevelFinishCleanSweep = new DBSString("LevelFinishCleanSweep");
    public static DBSString LevelFinishBuy = new DBSString("LevelFinishBuy");
    public static DBSString LevelFinishNoMoreAds = new DBSString("LevelFinishNoMoreAds");
    public static DBSString LevelFinishSweetBonuses = new DBSString("LevelFinishSweetBonuses");

    /// <summary>
    /// Keys for the purchase popup and for ad, purchase and Game Center sign-in errors.
    /// </summary>
    public static DBSString PurchasePopupBuyButton = new DBSString("PurchasePopupBuyButton");
    public static DBSString PurchasePopupLevels = new DBSString("PurchasePopupLevels");
    public static DBSString PurchasePopupMechanics = new DBSString("PurchasePopupMechanics");
    public static DBSString PurchasePopupSkins = new DBSString("PurchasePopupSkins");
    public static DBSString ErrorAdUnavailable = new DBSString("ErrorAdUnavailable");
    public static DBSString ErrorPurchaseFailed = new DBSString("ErrorPurchaseFailed");
    public static DBSString ErrorGameCenterSignInFail = new DBSString("ErrorGameCenterSignInFail");

    /// <summary>
    /// Keys for skin and wallpaper unlock requirements and notifications.
    /// </summary>
    public static DBSString SkinRequirement = new DBSString("SkinRequirement");
    public static DBSString WallpaperRequirement1 = new DBSString("WallpaperRequirement1");
    public static DBSString WallpaperRequirement2 = new DBSString("WallpaperRequirement2");
    public static DBSString SkinUnlockNotification = new DBSString("SkinUnlockNotification");
    public static DBSString WallpaperUnlockNotification = new DBSString("WallpaperUnlockNotification");

    public static DBSString WallpaperInstructions = new DBSString("WallpaperInstructions");

    /// <summary>
    /// Set only by the constructor.
    /// </summary>
    public string Key { get; private set; }
}
