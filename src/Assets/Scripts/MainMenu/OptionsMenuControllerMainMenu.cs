/*
 * Main-menu options page that adds skin and wallpaper choices to the base volume and language
 * controls. Start takes the skin buttons' scene sprites as their selected look and shows the
 * normal skin. A coroutine then waits for the IAP manager before loading GameState and applying
 * the saved skin. The bunny skin needs both a GameState unlock and the patron pack; with only the
 * unlock, a purchase popup is offered whose success callback applies the skin. Unlocked wallpapers
 * lead to a download page and locked ones show a requirement message, while dragging shows a
 * scrollbar that fades out after a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using GameAnalyticsSDK;

public class OptionsMenuControllerMainMenu : OptionsMenuController 
{
    public Button SkinButtonNormal;
    public Button SkinButtonBunny;
    public Sprite SpriteSkinButtonNormalOff;
    public Sprite SpriteSkinButtonBunnyOff;
    public Slider SkinSlider;
    public Text VolumeText;
    public Text SkinText;
    public Text WallpapersText;

    public MainMenuController MainMenu;

    public FadeHelper ScrollbarBackgroundFader;
    public FadeHelper ScrollbarHandleFader;
    public Image SkinPadlock;
    public Image[] WallpaperPadlocks;

    /// <summary>
    /// Filled in Start from the buttons' sprites as placed in the scene.
    /// </summary>
    private Image NormalSkinImage;
    private Image BunnySkinImage;
    private Sprite SpriteSkinButtonNormalOn;
    private Sprite SpriteSkinButtonBunnyOn;

    /// <summary>
    /// Mirrors SkinSlider: false with value 0, true with value 1. The toggle button flips it.
    /// </summary>
    private bool bunnySkinOn = false;

    /// <summary>
    /// Index from the last click on an unlocked wallpaper, read when WallpaperContinueEvent fires,
    /// since that event carries no argument.
    /// </summary>
    private int wallpaperIndexToDownload;

    private UnityEvent WallpaperContinueEvent;

    private IEnumerator scrollbarCountdownCoroutine;


    protected override void Start()
    {
        // base.Start calls the overridden RefreshLanguage, so MainMenu and the extra texts must
        // already be assigned.
        base.Start();

        NormalSkinImage = SkinButtonNormal.GetComponent<Image>();
        BunnySkinImage = SkinButtonBunny.GetComponent<Image>();

        SpriteSkinButtonNormalOn = NormalSkinImage.sprite;
        SpriteSkinButtonBunnyOn = BunnySkinImage.sprite;

        NormalSkinImage.sprite = SpriteSkinButtonNormalOn;
        BunnySkinImage.sprite = SpriteSkinButtonBunnyOff;

        bunnySkinOn = false;

        SkinSlider.value = 0f;

        WallpaperContinueEvent = new UnityEvent();
        WallpaperContinueEvent.AddListener(GetWallpaperEvent);

        StartCoroutine(InitializeAfterSoomlaCoroutine());

        // check for unlocks
        GameState.Singleton.ShowUnlockNotificationsIfNecessary();
    }

    /// <summary>
    /// Polls every three frames until IAPManager reports it is ready, because the ownership checks
    /// below depend on it. It keeps waiting for as long as that is not the case.
    /// </summary>
    private IEnumerator InitializeAfterSoomlaCoroutine()
    {
        // wait for soomla to be initialized
        while (true)
        {
            yield return null;
            yield return null;
            yield return null;

            if (IAPManager.Singleton.IsInitialized())
            {
                break;
            }
        }

        Debug.Log("soomla looks to be initialized from main menu options controller");
        GameState.Singleton.Load();

        Skin selectedSkin = GameState.Singleton.GetSkinState();

        switch (selectedSkin)
        {
            case Skin.NORMAL:
                SetSkin(false);
            break;
            case Skin.BUNNY:
                // A saved bunny skin without the patron pack falls back to normal, and
                // SetSkin(false) saves that choice.
                if (!IAPManager.Singleton.DoWeOwnPatronPack())
                {
                    Debug.LogError("bunny skin initialized on but we don't own patron pack");
                    SetSkin(false);
                }
                else
                {
                    SetSkin(true);
                }
            break;
            default:
                SetSkin(false);
            break;
        }

        // no need to show the padlocks over the wallpapers and skin if we own all packs
        if (IAPManager.Singleton.DoWeOwnPatronPack())
        {
            DisablePadlocks();
        }
    }

    /// <summary>
    /// bunny=false always switches to normal and saves. bunny=true applies only when the skin is
    /// both unlocked and owned. If it is unlocked but not owned, a purchase popup opens and nothing
    /// changes until OnBuyPatronPackSuccess; if it is locked, only the requirement text appears.
    /// </summary>
    private void SetSkin(bool bunny)
    {
        if (bunny)
        {
            if (GameState.Singleton.IsSkinUnlocked() && IAPManager.Singleton.DoWeOwnPatronPack())
            {
                SetBunnySkin();
            }
            else if (GameState.Singleton.IsSkinUnlocked())
            {
                PurchasePopup.PopUpPurchase(OnBuyPatronPackSuccess, MainMenu.OpenPopupEvent, MainMenu.ClosePopupEvent);
            }
            else
            {
                string greyedOut = LocalizationManager.GetString(DBSString.SkinRequirement);

                GenericTextBoxController.PopUpTextBox(greyedOut);
            }            
        }
        else
        {
            NormalSkinImage.sprite = SpriteSkinButtonNormalOn;
            BunnySkinImage.sprite = SpriteSkinButtonBunnyOff;

            bunnySkinOn = false;
            SkinSlider.value = 0f;

            GameState.Singleton.SetSkinState(Skin.NORMAL);
            GameState.Singleton.Save();
        }
    }

    private void OnBuyPatronPackSuccess()
    {
        GameAnalytics.NewDesignEvent("Menu:OptionsBuyPatronSkin:Success");
        SetBunnySkin();
    }

    private void SetBunnySkin()
    {
        Debug.Log("setting bunny skin");
        NormalSkinImage.sprite = SpriteSkinButtonNormalOff;
        BunnySkinImage.sprite = SpriteSkinButtonBunnyOn;

        bunnySkinOn = true;
        SkinSlider.value = 1f;

        DisablePadlocks();

        GameState.Singleton.SetSkinState(Skin.BUNNY);
        GameState.Singleton.Save();
    }

    /// <summary>
    /// Hides only the padlocks GameState reports as unlocked; the rest stay visible even with the
    /// pack owned. WallpaperPadlocks[i] is checked against wallpaper index i.
    /// </summary>
    private void DisablePadlocks()
    {
        if (GameState.Singleton.IsSkinUnlocked())
        {
            SkinPadlock.enabled = false;
        }

        for (int i = 0;  i < WallpaperPadlocks.Length; i++)
        {
            if (GameState.Singleton.IsWallpaperUnlocked(i))
            {
                WallpaperPadlocks[i].enabled = false;
            }
        }
    }

    public void ClickSkinButtonNormal()
    {
        Debug.Log("clicked normal skin");
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        SetSkin(false);
    }

    public void ClickSkinButtonBunny()
    {
        Debug.Log("clicked bunny skin");
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        SetSkin(true);
    }

    /// <summary>
    /// Asks for the opposite of the current skin; turning bunny on can still end in a popup
    /// instead.
    /// </summary>
    public void ClickSkinButtonToggle()
    {
        Debug.Log("clicked toggle");
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        SetSkin(!bunnySkinOn);
    }

    /// <summary>
    /// Also refreshes the main menu's banner texts, since a language change made here affects them.
    /// </summary>
    protected override void RefreshLanguage()
    {
        base.RefreshLanguage();

        VolumeText.text = LocalizationManager.GetString(DBSString.OptionsVolume);
        SkinText.text = LocalizationManager.GetString(DBSString.OptionsSkin);
        WallpapersText.text = LocalizationManager.GetString(DBSString.OptionsWallpapers);

        MainMenu.RefreshLanguage();
    }

    /// <summary>
    /// Each drag restarts the countdown, so the scrollbar fades out one second after the last drag.
    /// </summary>
    public void OnMenuDragged()
    {
        ScrollbarBackgroundFader.FadeIn();
        ScrollbarHandleFader.FadeIn();

        if (scrollbarCountdownCoroutine != null)
        {
            StopCoroutine(scrollbarCountdownCoroutine);
        }

        scrollbarCountdownCoroutine = ScrollbarCountdownCoroutine();
        StartCoroutine(scrollbarCountdownCoroutine);
    }

    private IEnumerator ScrollbarCountdownCoroutine()
    {
        yield return new WaitForSeconds(1f);

        ScrollbarBackgroundFader.FadeOut();
        ScrollbarHandleFader.FadeOut();
    }

    /// <summary>
    /// For unlocked wallpapers, the instructions popup's continue event reaches GetWallpaperEvent,
    /// which uses the stored index.
    /// </summary>
    public void ClickWallpaper(int wallpaperIndex)
    {
        Debug.Log("clicked wallpaper " + wallpaperIndex);
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        if (GameState.Singleton.IsWallpaperUnlocked(wallpaperIndex))
        {
            wallpaperIndexToDownload = wallpaperIndex;
            GenericTextBoxController.PopUpWallpaperInstructions(MainMenu.OpenPopupEvent, MainMenu.ClosePopupEvent, WallpaperContinueEvent);
        }
        else
        {
            string greyedOut = GetWallpaperRequirementMessage(wallpaperIndex);

            GenericTextBoxController.PopUpTextBox(greyedOut);
        }
    }

    /// <summary>
    /// Indices below TotalPacks use the first message, shown one-based (index 0 gives 1). Others
    /// use the second message with index - 3 (index 5 gives 2).
    /// </summary>
    private string GetWallpaperRequirementMessage(int wallpaperIndex)
    {
        string message;

        if (wallpaperIndex < GameState.TotalPacks)
        {
            message = LocalizationManager.GetString(DBSString.WallpaperRequirement1);
            message = string.Format(message, wallpaperIndex + 1);
        }
        else
        {
            message = LocalizationManager.GetString(DBSString.WallpaperRequirement2);
            message = string.Format(message, wallpaperIndex - 3);
        }

        return message;
    }

    private void OnBuyPatronPackSuccessWallpaper()
    {
        GameAnalytics.NewDesignEvent("Menu:OptionsBuyPatronWallpaper:Success");
        DisablePadlocks();
    }

    private void GetWallpaperEvent()
    {
        GetWallpaperEvent(wallpaperIndexToDownload);
    }

    /// <summary>
    /// Accepts only indices 0..7, matching the eight IDs; any other index logs an error and does
    /// nothing. Otherwise it opens the address built from the base and the chosen ID.
    /// </summary>
    private void GetWallpaperEvent(int wallpaperIndex)
    {
        string urlBase = "http://imgur.com/download/";

        GameAnalytics.NewDesignEvent("Menu:OptionsSetWallpaper:" + wallpaperIndex);

        string[] imageIDs = new string[]
        {
            "GSVj82H",
            "q7rHqOh",
            "fcaZwKT",
            "TnLRJUh",
            "YjD08rH",
            "BQLljwv",
            "2SlwdrT",
            "OFhnpGf"
        };

        if (wallpaperIndex < 0 || wallpaperIndex >= imageIDs.Length)
        {
            string error = string.Format("wallpaperNumber {0} is not a valid wallpaper number. Should be [0-{1}]", wallpaperIndex, imageIDs.Length - 1);
            Debug.LogError(error);
            return;
        }

        string url = urlBase + imageIDs[wallpaperIndex];

        Application.OpenURL(url);
    }
}
