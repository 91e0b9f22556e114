/*
 * Shows and hides a purchase popup that scales in and out at a key button's position on the
 * level-select screen. StartPopup records the button to follow and the pack number, then starts
 * the grow animation. Update moves the popup and its close button to that button's position each
 * frame. isPopupOpen blocks reopening or a second close, and is cleared only when the shrink
 * animation finishes. A purchase goes through the IAP manager and, on success, reloads the
 * level-select scene on the stored pack.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class LevelSelectPopupController : MonoBehaviour
{
    /// <summary>
    /// Optional callback that BuyMenuStopCoroutine runs once the popup has finished shrinking.
    /// </summary>
    private delegate void CloseFinishDelegate();

    public GameObject PopupParent;
    public Button BuyButton;
    public GameObject ClosePopupButton;
    public LevelSelectController LevSelectController;

    public Text TextNoMoreAds;
    public Text TextAndSweetBonuses;
    public Text TextBuyButton;

    private RectTransform popupRectTransform;
    private Button closePopupButtonButton;
    /// <summary>
    /// Null until StartPopup runs; while it is null, SetPopupPosition leaves the popup where it is.
    /// </summary>
    private GameObject keyButtonToFollow;

    private Vector3 popupMaxScale = new Vector3(1, 1, 1);
    /// <summary>
    /// Zero x and y make the popup invisible without deactivating it; z stays 1.
    /// </summary>
    private Vector3 popupMinScale = new Vector3(0, 0, 1);
    private float scaleTime = 0.25f;

    /// <summary>
    /// -1 means no pack has been chosen; DoneClosingDelegate and BuySuccessReload both log an error
    /// in that case.
    /// </summary>
    private int packToUnlock = -1;
    private bool isPopupOpen = false;


    // Monobehavior methods
    void Start()
    {
        popupRectTransform = PopupParent.GetComponent<RectTransform>();
        if (popupRectTransform == null)
        {
            Debug.LogError("Can't find rect transform as a component of the level select popup");
        }
        // Starts at minimum scale so the first StartPopup grows the popup from nothing.
        popupRectTransform.localScale = popupMinScale;

        closePopupButtonButton = ClosePopupButton.GetComponent<Button>();
        ClosePopupButton.SetActive(false);
        closePopupButtonButton.interactable = false;

        InitStrings();
    }

    void Update()
    {
        SetPopupPosition();
    }

    private void SetPopupPosition()
    {
        if (keyButtonToFollow != null)
        {
            Vector3 buttonPosition = keyButtonToFollow.transform.position;
            ClosePopupButton.transform.position = buttonPosition;
            PopupParent.transform.position = buttonPosition;
        }
    }


    // private methods
    private void InitStrings()
    {
        TextNoMoreAds.text = LocalizationManager.GetString(DBSString.LevelFinishNoMoreAds);
        TextAndSweetBonuses.text = LocalizationManager.GetString(DBSString.LevelFinishSweetBonuses);
        TextBuyButton.text = LocalizationManager.GetString(DBSString.LevelFinishBuy);
    }

    // Click methods
    public void StartPopup(GameObject keyButton, int packNumber)
    {
        // Ignored while the popup is open or growing, so two grow coroutines never run together.
        if (isPopupOpen)
        {
            return;
        }

        keyButtonToFollow = keyButton;
        SetPopupPosition();

        packToUnlock = packNumber;
        isPopupOpen = true;
        StartCoroutine(BuyMenuStartCoroutine());
    }

    public void EndPopup()
    {
        // The level-select controller calls this on every page change, so it must do nothing when
        // the popup is closed.
        if (isPopupOpen == false)
        {
            return;
        }

        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        StartCoroutine(BuyMenuStopCoroutine(null));
    }

    private void DoneClosingDelegate()
    {
        if (packToUnlock < 0)
        {
            Debug.LogError("pack to unlock is " + packToUnlock);
        }
        LevSelectController.UnlockRow(packToUnlock);
    }

    public void ClickBuy()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        if (IAPManager.Singleton.DoWeOwnPatronPack())
        {
            Debug.LogError("we already own it, we should not have been able to reach this method");
            BuySuccessReload();
            return;
        }

        GameAnalytics.NewDesignEvent("Menu:LevSelBuyPatron:Clicked");

        IAPManager.Singleton.BuyPatronPack(BuySuccessDelegate);
    }

    private void BuySuccessDelegate()
    {
        GameAnalytics.NewDesignEvent("Menu:LevSelBuyPatron:Success");
        BuySuccessReload();
    }

    private void BuySuccessReload()
    {
        if (packToUnlock < 0)
        {
            Debug.LogError("pack to unlock is " + packToUnlock);
        }
        else
        {
            // The reloaded level select then opens on this pack's page.
            Globals.SetCurrentPackIndex(packToUnlock);
        }

        Globals.LoadNextScene("Level_Select");
    }

    private IEnumerator BuyMenuStartCoroutine()
    {
        float time = 0;
        ClosePopupButton.SetActive(true);

        // The buttons become interactable only after the popup reaches full scale.
        while (time < scaleTime)
        {
            popupRectTransform.localScale = Vector3.Lerp(popupMinScale, popupMaxScale, time / scaleTime);
            yield return null;
            time += Time.deltaTime;
        }

        popupRectTransform.localScale = popupMaxScale;
        BuyButton.interactable = true;
        closePopupButtonButton.interactable = true;
    }

    private IEnumerator BuyMenuStopCoroutine(CloseFinishDelegate finishDelegate)
    {
        BuyButton.interactable = false;
        closePopupButtonButton.interactable = false;

        float time = 0;

        while (time < scaleTime)
        {
            popupRectTransform.localScale = Vector3.Lerp(popupMaxScale, popupMinScale, time / scaleTime);
            yield return null;
            time += Time.deltaTime;
        }

        popupRectTransform.localScale = popupMinScale;
        // isPopupOpen is cleared only here, so a StartPopup during the shrink is ignored.
        BuyButton.interactable = true;
        ClosePopupButton.SetActive(false);
        isPopupOpen = false;
        if (finishDelegate != null)
        {
            finishDelegate();
        }
    }
}
