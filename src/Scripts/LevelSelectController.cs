/*
 * Builds and runs the paged level-select screen. Start loads the game state, localises the texts,
 * sets up the padlocks and jumps the scroll view to the current pack's page, or to page 5 when
 * ShowComingSoonScreen is set. It then walks each pack's row objects: it initialises every bunny
 * button with the highest cleared level found so far in that pack, and shows one of three row
 * backgrounds based on firstUnlockableRow. Each frame, Update watches the scroll page to move the
 * filled page dot, close the popup and play a pack's padlock animation on its first visit after
 * unlocking. The popup events switch the Android back key, which returns to the main menu, on and
 * off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using GameAnalyticsSDK;

public class LevelSelectController : MonoBehaviour
{
    /// <summary>
    /// With RowsPerPack + 1 as firstUnlockableRow, the value is past the last row, so no row is
    /// unlockable and every row shows as completed.
    /// </summary>
    private const int RowsPerPack = 5;

    /// <summary>
    /// Static so another scene can set it before this one loads; Start resets it to false, so it
    /// applies to one load only.
    /// </summary>
    public static bool ShowComingSoonScreen = false;
    public LevelSelectPopupController PopupController;

    public Sprite BunnyButtonLocked;
    public Sprite BunnyButtonUnlocked;
    public Sprite BunnyButton1;
    public Sprite BunnyButton2;
    public Sprite BunnyButton3;

    public HorizontalScrollSnap ScrollSnapController;
    /// <summary>
    /// Row parent objects for each pack, in display order. Their position gives the row index, and
    /// their child bunny buttons, counted across rows, give the level index.
    /// </summary>
    public GameObject[] RowsPack1;
    /// <summary>
    /// Indexed by row inside Start, so each array needs an entry for every row of its pack.
    /// </summary>
    public Image[] RowUnlockableTopsPack1;
    public GameObject[] RowsPack2;
    public Image[] RowUnlockableTopsPack2;
    public GameObject[] RowsPack3;
    public Image[] RowUnlockableTopsPack3;
    public GameObject[] RowsPack4;
    public Image[] RowUnlockableTopsPack4;

    public string RowBackgroundsObjectName;
    public string BackgroundCompletedName;
    public string BackgroundUnlockableName;
    public string BackgroundLockedName;
    public string UnlockSparkleName;
    public string BunnyHGroupName;
    public string BunnyButtonName;
    public string BunnyUnlockedEffectName;
    public string UnlockButtonGroupName;
    public float BackgroundTransitionTime;

    public Text TextComingSoon;
    public Text TextFollowOnFacebook;

    public Image[] PadlockImages;
    /// <summary>
    /// One filled dot per page: pages 1 to 5 map to entries 0 to 4, and CheckForPageUpdate lights
    /// only the current page's dot.
    /// </summary>
    public Image[] FilledDotImages;

    // private variables
    private List<int> firstUnlockableRow;
    /// <summary>
    /// The outer index of these lists is the pack. The inner lists get an entry only for rows that
    /// have all the required child objects.
    /// </summary>
    private List<List<GameObject>> unlockButtonGroups;
    private List<List<GameObject>> completedBackgrounds;
    private List<List<GameObject>> unlockableBackgrounds;
    private List<List<GameObject>> lockedBackgrounds;
    private List<List<GameObject>> unlockSparkles;
    private GameObject[][] allPacks;
    private Image[][] allUnlockableTops;
    /// <summary>
    /// Filled as [pack, level] in Start, so no pack may hold more buttons than
    /// GameState.LevelsPerPack.
    /// </summary>
    private LevelSelectBunnyButton[,] allBunnyButtons;
    /// <summary>
    /// For each pack, the highest level index with nonzero dust progress, or -1 when there is none.
    /// </summary>
    private List<int> lastBeatenLevels;
    /// <summary>
    /// Passed to the purchase popup so the Android back key is ignored while the popup is open.
    /// </summary>
    private UnityEvent openPopupEvent;
    private UnityEvent closePopupEvent;

    // private state
    private bool androidButtonsEnabled = true;
    /// <summary>
    /// Starts at -1 so the first Update treats the initial page as a change and lights its dot.
    /// </summary>
    private int pageLastFrame = -1;

    // monobehavior methods
    void Start()
    {
        MusicManager.Singleton.PlayMusic(MusicManager.Singleton.MenuMusic);
        openPopupEvent = new UnityEvent();
        // The open and close events only switch androidButtonsEnabled.
        openPopupEvent.AddListener(DisableAndroidButtons);

        closePopupEvent = new UnityEvent();
        closePopupEvent.AddListener(EnableAndroidButtons);

        // This call assumes a script is running to initialize the game state
        GameState.Singleton.Load();

        if (TextComingSoon == null)
        {
            Debug.LogError("TextComingSoon is null");
        }
        else
        {
            TextComingSoon.text = LocalizationManager.GetString(DBSString.ComingSoon);
        }

        if (TextFollowOnFacebook == null)
        {
            Debug.LogError("TextFollowOnFacebook is null");
        }
        else
        {
            TextFollowOnFacebook.text = LocalizationManager.GetString(DBSString.FollowFacebook);
        }

        // Padlocks of packs whose unlock was already seen are hidden here; unseen ones stay
        // visible until AnimatePadlockIfNecessary plays them.
        InitPadlocks();

        if (ShowComingSoonScreen)
        {
            ShowComingSoonScreen = false;
            ScrollSnapController.SetScreenImmediate(5);
        }
        else
        {
            // Pack index n is shown on page n + 1, matching the mapping in CheckForPageUpdate;
            // page 5 comes after the four pack pages.
            ScrollSnapController.SetScreenImmediate(Globals.CurrentLevelPackIndex + 1);
        }

        firstUnlockableRow = new List<int>();
        unlockButtonGroups = new List<List<GameObject>>();
        completedBackgrounds = new List<List<GameObject>>();
        unlockableBackgrounds = new List<List<GameObject>>();
        lockedBackgrounds = new List<List<GameObject>>();
        unlockSparkles = new List<List<GameObject>>();
        allBunnyButtons = new LevelSelectBunnyButton[GameState.TotalPacks, GameState.LevelsPerPack];
        lastBeatenLevels = new List<int>();

        allPacks = new GameObject[][]
        {
            RowsPack1,
            RowsPack2,
            RowsPack3,
            RowsPack4
        };

        allUnlockableTops = new Image[][]
        {
            RowUnlockableTopsPack1,
            RowUnlockableTopsPack2,
            RowUnlockableTopsPack3,
            RowUnlockableTopsPack4
        };

        bool doWeOwnPatronPack = IAPManager.Singleton.DoWeOwnPatronPack();

        for (int i = 0; i < allPacks.Length; ++i)
        {
            // level runs across all rows of the pack, so it matches the per-pack level index used
            // by GameState; row counts the row parents.
            int level = 0;
            int row = 0;
            // Carried across rows and updated before each button is initialised. Example: with
            // dust on levels 0 to 2, level 3 becomes the next playable button and levels 4 and on
            // are locked.
            int lastBeatenLevel = -1;

            unlockButtonGroups.Add(new List<GameObject>());
            completedBackgrounds.Add(new List<GameObject>());
            unlockableBackgrounds.Add(new List<GameObject>());
            lockedBackgrounds.Add(new List<GameObject>());
            unlockSparkles.Add(new List<GameObject>());
            // Picks the row that shows the unlockable background. With the patron pack, or in pack
            // 0, no row does and all rows show as completed. In pack 1, row 0 is completed and row
            // 1 is unlockable. Later packs are unlockable from row 0, with every row after it
            // locked.
            if (doWeOwnPatronPack)
            {
                firstUnlockableRow.Add(RowsPerPack + 1);
            }
            else if (i < 1)
            {
                firstUnlockableRow.Add(RowsPerPack + 1);
            }
            else if (i == 1)
            {
                firstUnlockableRow.Add(1);
            }
            else
            {
                firstUnlockableRow.Add(0);
            }
            foreach (GameObject parent in allPacks[i])
            {
                GameObject bunnyHolder = Utilities.GetChildWithName(parent, BunnyHGroupName);
                List<GameObject> bunnyButtons = Utilities.GetChildrenWithName(bunnyHolder, BunnyButtonName);

                foreach (GameObject bunnyButton in bunnyButtons)
                {
                    int dustProgress = GameState.Singleton.GetDustProgressForLevel(i, level);
                    if (dustProgress != 0)
                    {
                        lastBeatenLevel = level;
                    }
                    allBunnyButtons[i, level] = bunnyButton.GetComponent<LevelSelectBunnyButton>();
                    allBunnyButtons[i, level].InitializeBunny(this, i, level, lastBeatenLevel);
                    level++;
                }

                GameObject unlockSparkle = Utilities.GetChildWithName(parent, UnlockSparkleName);
                GameObject unlockButtonGroup = Utilities.GetChildWithName(parent, UnlockButtonGroupName);
                GameObject backgroundsGroup = Utilities.GetChildWithName(parent, RowBackgroundsObjectName);


                // A row missing any of these children gets no background handling, but row still
                // advances below.
                if (backgroundsGroup != null &&
                    unlockButtonGroup != null &&
                    unlockSparkle != null)
                {
                    unlockButtonGroups[i].Add(unlockButtonGroup);
                    unlockSparkles[i].Add(unlockSparkle);

                    GameObject completed = Utilities.GetChildWithName(backgroundsGroup, BackgroundCompletedName);
                    GameObject unlockable = Utilities.GetChildWithName(backgroundsGroup, BackgroundUnlockableName);
                    GameObject locked = Utilities.GetChildWithName(backgroundsGroup, BackgroundLockedName);

                    if (completed != null && unlockable != null && locked != null)
                    {
                        completedBackgrounds[i].Add(completed);
                        unlockableBackgrounds[i].Add(unlockable);
                        lockedBackgrounds[i].Add(locked);

                        // Everything is hidden first, so that exactly one of the three backgrounds
                        // ends up active.
                        completed.SetActive(false);
                        unlockable.SetActive(false);
                        locked.SetActive(false);
                        allUnlockableTops[i][row].gameObject.SetActive(false);
                        unlockButtonGroup.SetActive(false);

                        if (row < firstUnlockableRow[i])
                        {
                            completed.SetActive(true);
                        }
                        else if (row == firstUnlockableRow[i])
                        {
                            unlockable.SetActive(true);
                            allUnlockableTops[i][row].gameObject.SetActive(true);
                            unlockButtonGroup.SetActive(true);
                        }
                        else
                        {
                            locked.SetActive(true);
                        }
                    }
                }
                // Incremented for every row parent, so row stays aligned with allUnlockableTops
                // and firstUnlockableRow.
                row++;
            }

            lastBeatenLevels.Add(lastBeatenLevel);
        }

        // this must be after the entire scene is initialized
        GameState.Singleton.ShowUnlockNotificationsIfNecessary();
    }

    void Update()
    {
        // The back key returns to the main menu unless a purchase popup has switched it off.
        if (androidButtonsEnabled && Utilities.GetAndroidBack())
        {
            ClickPackSelect();
        }

        CheckForPageUpdate();
    }

    // private methods
    private void CheckForPageUpdate()
    {
        int currentPage = ScrollSnapController.CurrentPage;
        // This block runs only on the frame the page changes.
        if (pageLastFrame != currentPage)
        {
            // Pages 2 to 4 are packs 1 to 3; page 1 (pack 0) never triggers a padlock animation.
            if ((currentPage >= 2) && (currentPage <= 4))
            {
                int currentPackIndex = currentPage - 1;
                AnimatePadlockIfNecessary(currentPackIndex);
            }
            // Any open popup closes when the page changes; EndPopup returns at once if none is
            // open.
            PopupController.EndPopup();

            // The range check skips page 0, any page beyond the five dots and the initial -1.
            if (((pageLastFrame - 1) >= 0) && ((pageLastFrame - 1) <= 4))
            {
                FilledDotImages[pageLastFrame - 1].gameObject.SetActive(false);
            }

            if (((currentPage - 1) >= 0) && ((currentPage - 1) <= 4))
            {
                FilledDotImages[currentPage - 1].gameObject.SetActive(true);
            }
        }

        pageLastFrame = currentPage;
    }

    // onclick methods
    public void ClickKeyButton(int packNumber)
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        // On a successful purchase the scene reloads on pack index 1. The two events turn the back
        // key off and on around the popup.
        PurchasePopup.PopUpPurchase(BuySuccessReload, openPopupEvent, closePopupEvent);
    }

    private void BuySuccessReload()
    {
        // Reloading reruns Start, so rows and buttons are rebuilt with the patron pack now owned.
        Globals.SetCurrentPackIndex(1);
        Globals.LoadNextScene("Level_Select");
    }

    public void UnlockRow(int packNumber)
    {
        Debug.LogError("UnlockRow should never be called any more.");
    }

    /// <summary>
    /// Scales the group from startScale to midScale over the first half of
    /// BackgroundTransitionTime, then to endScale while fading its images out. Finally it hides the
    /// group and restores startScale, so it reappears at normal size later. Time is added after
    /// each yield, so the first frame uses percent 0.
    /// </summary>
    private IEnumerator ButtonScaleCoroutine(GameObject buttonGroup, float startScale, float midScale, float endScale)
    {
        Vector3 startSize = Vector3.one * startScale;
        Vector3 midSize = Vector3.one * midScale;
        Vector3 endSize = Vector3.one * endScale;

        float time = 0;

        Image[] childrenImages = buttonGroup.GetComponentsInChildren<Image>();

        // Every child image takes the first image's RGB during the fade, and the group must
        // contain at least one Image.
        Color baseColor = childrenImages[0].color;
        Color childColor = baseColor;

        while (time < BackgroundTransitionTime / 2)
        {
            float percent = time / (BackgroundTransitionTime / 2);
            buttonGroup.transform.localScale = Vector3.Lerp(startSize, midSize, percent);

            yield return null;
            time += Time.deltaTime;
        }

        time = 0;
        while (time < BackgroundTransitionTime / 2)
        {
            float percent = time / (BackgroundTransitionTime / 2);
            buttonGroup.transform.localScale = Vector3.Lerp(midSize, endSize, percent);
            childColor.a = 1.0f - percent;
            foreach (Image childImage in childrenImages)
            {
                childImage.color = childColor;
            }

            yield return null;
            time += Time.deltaTime;
        }

        buttonGroup.SetActive(false);
        buttonGroup.transform.localScale = startSize;
    }

    /// <summary>
    /// Hides the group, waits 2.6/4 of BackgroundTransitionTime, then fades it in over the
    /// remaining 1.4/4 with its button disabled, so it cannot be clicked mid-fade. Example: a 2
    /// second transition waits 1.3 s and fades for 0.7 s.
    /// </summary>
    private IEnumerator ButtonAppearCoroutine(GameObject buttonGroup)
    {
        float waitTime = BackgroundTransitionTime * (2.6f / 4.0f);
        float animationTime = BackgroundTransitionTime * (1.4f / 4.0f);

        buttonGroup.SetActive(false);
        yield return new WaitForSeconds(waitTime);

        buttonGroup.SetActive(true);
        buttonGroup.GetComponentInChildren<Button>().interactable = false;

        Image[] childrenImages = buttonGroup.GetComponentsInChildren<Image>();

        Color baseColor = childrenImages[0].color;
        Color childColor = baseColor;

        float time = 0;
        while (time < animationTime)
        {
            float percent = time / animationTime;
            childColor.a = percent;
            foreach (Image childImage in childrenImages)
            {
                childImage.color = childColor;
            }

            yield return null;
            time += Time.deltaTime;
        }

        // The loop stops before percent reaches 1, so full alpha is set explicitly here.
        childColor.a = 1.0f;
        foreach (Image childImage in childrenImages)
        {
            childImage.color = childColor;
        }

        buttonGroup.GetComponentInChildren<Button>().interactable = true;
    }

    public void ClickBunny(int pack, int level)
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        Globals.SetCurrentLevelIndex(pack, level);
        Globals.LoadNextScene("main");
    }

    public void ClickPackSelect()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        Globals.LoadNextScene("main-menu");
    }

    public void ClickFacebook()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        GameAnalytics.NewDesignEvent("Menu:LevSelFacebook:Clicked");
        Application.OpenURL("https://www.facebook.com/ExampleGamePage");
    }

    /// <summary>
    /// PadlockImages[0] belongs to pack index 1, so i starts at 1; AnimatePadlockIfNecessary uses
    /// the same offset with packIndex - 1.
    /// </summary>
    private void InitPadlocks()
    {
        int i = 1;
        foreach (Image padlock in PadlockImages)
        {
            // Takes the first Text under the padlock, so each padlock needs one.
            Text text = padlock.gameObject.GetComponentsInChildren<Text>()[0];
            bool alreadySeen = GameState.Singleton.SeenThisUnlockLevelSelect(i);

            text.text = PadlockUtils.GetPadlockString(i);
            if (alreadySeen)
            {
                padlock.gameObject.SetActive(false);
                text.gameObject.SetActive(false);
            }
            else
            {
                padlock.gameObject.SetActive(true);
                text.gameObject.SetActive(true);
            }

            ++i;
        }
    }

    private void AnimatePadlockIfNecessary(int packIndex)
    {
        bool shouldPackBeUnlocked = GameState.Singleton.ShouldPackBeUnlocked(packIndex);
        bool hasBeenSeen = GameState.Singleton.SeenThisUnlockLevelSelect(packIndex);
        // This state is only logged; the method carries on.
        if (hasBeenSeen && !shouldPackBeUnlocked)
        {
            Debug.LogError("Unexpected state. We have seen this pack unlock but it shouldn't be. PackIndex = " + packIndex);
        }

        // Runs once per pack: marking the pack as seen and saving makes later visits and
        // InitPadlocks skip it.
        if (shouldPackBeUnlocked && !hasBeenSeen)
        {
            Debug.Log("unlocking pack " + packIndex);
            int padlockImageIndex = packIndex - 1;

            if (PadlockImages.Length <= padlockImageIndex)
            {
                Debug.LogError(string.Format("can't get padlock image. PadlockImages.Length = {0} and padlockImageIndex = {1}",
                                          PadlockImages.Length,
                                          padlockImageIndex));
                return;
            }
            Image baseImageToUnlock = PadlockImages[padlockImageIndex];
            StartCoroutine(PadlockUtils.AnimateUnlockCoroutine(baseImageToUnlock));

            // disable the previous padlocks so we don't see the underneath when switching tabs
            int doneIndex = packIndex - 2;
            // Example: unlocking pack 3 animates PadlockImages[2] and hides entries 1 and 0. For
            // pack 1, doneIndex is -1 and the loop does nothing.
            for (int i = doneIndex; i >= 0; --i)
            {
                Image padlockImage = PadlockImages[i];
                Text text = padlockImage.gameObject.GetComponentInChildren<Text>();
                padlockImage.gameObject.SetActive(false);
                if (text != null)
                {
                    text.gameObject.SetActive(false);
                }
            }
            // Saved immediately so the animation does not replay after a scene reload.
            GameState.Singleton.MarkSeenUnlockLevelSelect(packIndex);
            GameState.Singleton.Save();
        }
    }

    public void ClickPageButton(int pageToGoTo)
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        ScrollSnapController.GoToPage(pageToGoTo);
    }

    private void DisableAndroidButtons()
    {
        androidButtonsEnabled = false;
    }

    private void EnableAndroidButtons()
    {
        androidButtonsEnabled = true;
    }
}
