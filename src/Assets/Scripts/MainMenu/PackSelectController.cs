/*
 * Pack selection page. Start loads GameState and sets up four pack buttons from it: a locked,
 * in-progress or complete sprite, the collected count, and a padlock. Pressing a button records
 * the pack index and loads the level select scene. A padlock stays up until its unlock has been
 * seen; LookAtThisScreen animates the padlocks of newly unlocked packs, marks them seen and saves.
 * The debug handlers rewrite progress or reset state, then open pack 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackSelectController : MonoBehaviour 
{
    public GameObject Pack1Button;
    public Text Pack1Collected;
    public Text Pack1Total;

    public GameObject Pack2Button;
    public Text Pack2Collected;
    public Text Pack2Total;

    public GameObject Pack3Button;
    public Text Pack3Collected;
    public Text Pack3Total;

    public GameObject Pack4Button;
    public Text Pack4Collected;
    public Text Pack4Total;

    public Sprite Pack1InProgress;
    public Sprite Pack1Complete;

    public Sprite Pack2Locked;
    public Sprite Pack2InProgress;
    public Sprite Pack2Complete;

    public Sprite Pack3Locked;
    public Sprite Pack3InProgress;
    public Sprite Pack3Complete;

    public Sprite Pack4Locked;
    public Sprite Pack4InProgress;
    public Sprite Pack4Complete;

    public Image Pack2Padlock;
    public Image Pack3Padlock;
    public Image Pack4Padlock;
	
	// Use this for initialization
	void Start () 
    {
        GameState.Singleton.Load();

        // Pack 0 passes null for its locked sprite and padlock. SetUpButton never reads the
        // padlock for pack 0, and uses the locked sprite only if GameState reports pack 0 as
        // locked.
        SetUpButton(Pack1Button, 0, null,        Pack1InProgress, Pack1Complete, Pack1Collected, Pack1Total, null);
        SetUpButton(Pack2Button, 1, Pack2Locked, Pack2InProgress, Pack2Complete, Pack2Collected, Pack2Total, Pack2Padlock);
        SetUpButton(Pack3Button, 2, Pack3Locked, Pack3InProgress, Pack3Complete, Pack3Collected, Pack3Total, Pack3Padlock);
        SetUpButton(Pack4Button, 3, Pack4Locked, Pack4InProgress, Pack4Complete, Pack4Collected, Pack4Total, Pack4Padlock);
	}

    /// <summary>
    /// The index is zero-based and is stored before the scene change starts.
    /// </summary>
    public void PressPackButton(int packNumberStartingAtZero)
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        Globals.SetCurrentPackIndex(packNumberStartingAtZero);

        Globals.LoadNextScene("Level_Select");
    }

    /// <summary>
    /// Checks only packs 1 and up, since pack 0 has no padlock. Each pack that is unlocked but not
    /// yet seen gets its padlock animated and marked seen, so the animation plays once. Index 1
    /// maps to Pack2Padlock, 2 to Pack3Padlock, and any higher index to Pack4Padlock.
    /// </summary>
    public void LookAtThisScreen()
    {
        bool atLeastOnePackUnlocked = false;

        for (int i = 1; i < GameState.TotalPacks; i++)
        {
            bool packIsUnlocked = GameState.Singleton.ShouldPackBeUnlocked(i);
            bool haveSeenUnlock = GameState.Singleton.SeenThisUnlockMainMenu(i);

            bool isUnlockedAndNotSeen = packIsUnlocked && !haveSeenUnlock;

            if (isUnlockedAndNotSeen)
            {
                Debug.Log("unlocking pack " + i);

                Image padlock;

                if (i == 1)
                {
                    padlock = Pack2Padlock;
                }
                else if (i == 2)
                {
                    padlock = Pack3Padlock;
                }
                else
                {
                    padlock = Pack4Padlock;
                }

                StartCoroutine(PadlockUtils.AnimateUnlockCoroutine(padlock));

                GameState.Singleton.MarkSeenUnlockMainMenu(i);

                atLeastOnePackUnlocked = true;
            }
        }

        // since we mark the unlocks as seen as we do the animation, we need to save them here
        if (atLeastOnePackUnlocked)
        {
            GameState.Singleton.Save();
        }
    }

    /// <summary>
    /// The padlock depends only on whether the unlock was seen, not on the unlock itself. An
    /// unlocked but unseen pack keeps its padlock and text, so LookAtThisScreen can animate it
    /// later. The seen-but-locked case is logged as an error, yet still hides the padlock.
    /// </summary>
    void SetUpButton(
        GameObject buttonObject, int packNumber,
        Sprite lockedSprite, Sprite inProgressSprite, Sprite completeSprite,
        Text collectedText, Text totalText, Image padlockImage
    )
    {
        Image image = buttonObject.GetComponent<Image>();
        Button button = buttonObject.GetComponent<Button>();

        bool packIsUnlocked = GameState.Singleton.ShouldPackBeUnlocked(packNumber);

        if (packNumber > 0) // pack 0 never has a padlock
        {
            // Takes the first Text found under the padlock's object.
            Text padlockText = padlockImage.gameObject.GetComponentsInChildren<Text>()[0];

            bool haveSeenUnlock = GameState.Singleton.SeenThisUnlockMainMenu(packNumber);

            if (haveSeenUnlock && !packIsUnlocked)
            {
                Debug.LogError("Unexpected state. We have seen this pack unlock but it shouldn't be. PackIndex = " + packNumber);
            }

            if (haveSeenUnlock)
            {
                // turn the image and text off
                padlockImage.gameObject.SetActive(false);
                padlockText.gameObject.SetActive(false);
            }
            else
            {
                // turn the image and text on with the appropriate text
                padlockImage.gameObject.SetActive(true);
                padlockText.gameObject.SetActive(true);


                padlockText.text = PadlockUtils.GetPadlockString(packNumber);
            }
        }

        if (packIsUnlocked)
        {
            int dustProgress = GameState.Singleton.GetDustProgressForPack(packNumber);
            // Complete only at exactly MaxBunniesPerPack collected; any lower count shows the
            // in-progress sprite.
            bool isThisPackComplete = (dustProgress == GameState.MaxBunniesPerPack);

            image.sprite = isThisPackComplete ? completeSprite : inProgressSprite;

            collectedText.gameObject.SetActive(true);
            totalText.gameObject.SetActive(true);

            collectedText.text = dustProgress.ToString();

            button.enabled = true;
        }
        else
        {
            image.sprite = lockedSprite;

            collectedText.gameObject.SetActive(false);
            totalText.gameObject.SetActive(false);

            // Disabling the Button component blocks presses while the object stays visible with
            // its locked sprite.
            button.enabled = false;
        }
    }

    /// <summary>
    /// Sets progress 3 on levels 0-23 of packs 0-3, turns on the IAP ownership override, then opens
    /// pack 0's level select.
    /// </summary>
    public void DEBUG_UnlockAll_Click()
    {
        for (int p = 0; p < 4; p++)
        {
            for (int l = 0; l < 24; l++)
            {
                GameState.Singleton.SetProgressForLevel(p, l, 3);
            }
        }

        IAPManager.Singleton._DebugOwnershipOverride = true;

        PressPackButton(0);
    }

    public void DEBUG_ResetAll_Click()
    {
        GameState.Singleton._DebugResetAll();

        PressPackButton(0);
    }

    /// <summary>
    /// Resets achievements first, then the game state, then opens pack 0.
    /// </summary>
    public void DEBUG_ResetAllAndAchievements_Click()
    {
        AchievementManager.Singleton.DEBUG_ResetAllAchievements_iOS();

        DEBUG_ResetAll_Click();
    }
}
