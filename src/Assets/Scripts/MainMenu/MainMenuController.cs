/*
 * Drives the scrolling main menu. Each frame, Update compares the scroller's current page with the
 * page it saw on the previous frame. This lets it run one-off actions when particular pages are
 * entered or left, and it then lights the matching page indicator. Button handlers jump to pages,
 * open external pages and popups, or toggle the social tab. The social tab slides between two
 * positions captured after the first frame, driven by one coroutine at a time. The popup open and
 * close events handed to popups switch the Android back and menu keys off and on.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using GameAnalyticsSDK;

public class MainMenuController : MonoBehaviour 
{
	public HorizontalScrollSnap ScrollingScript;
	public OptionsMenuController OptionsController;
	public PackSelectController PackSelectScript;
	public Image[] PageCircles;
    public Image DustCloud1;
    public Image DustCloud2;
	public Text CreditsBannerText;
	public Text OptionsBannerText;
	public Text LegalStuffButtonText;
    public RectTransform LayoutRect;
    public RectTransform SocialRect;
    public Canvas canvas;
    public Button SignInSocialButton;
    public Button SignInMenuButton;

    private Vector3 socialRectOpenLocalPosition;
    private Vector3 socialRectClosedLocalPosition;

    public UnityEvent OpenPopupEvent;
    public UnityEvent ClosePopupEvent;

    /// <summary>
    /// Page reported by ScrollingScript on the previous Update. It starts at 0, so on the very
    /// first frame, being on page 1 or 4 already counts as arriving there.
    /// </summary>
    private int pageLastFrame;

    private bool isSocialOpen;
    /// <summary>
    /// The social slide coroutine now running, kept so SetSocialTab can stop it before starting
    /// another.
    /// </summary>
    private IEnumerator currentSocialCoroutine;

    /// <summary>
    /// Cleared while a popup is open, so the Android back key doesn't quit the app and the menu key
    /// doesn't switch pages behind the popup.
    /// </summary>
    private bool androidButtonsEnabled = true;

    /// <summary>
    /// True until the first social slide has waited out its initial delay.
    /// </summary>
    private bool firstSocialAnimation = true;

	void Awake () 
	{
	}
	

	void Start () 
	{
        Application.targetFrameRate = 60;

        MusicManager.Singleton.PlayMusic(MusicManager.Singleton.MenuMusic);

        RefreshLanguage();

        InitPlatformSignInButtons();

        // Creating the events here replaces whatever the inspector assigned, so only these two
        // listeners are attached.
        OpenPopupEvent = new UnityEvent();
        OpenPopupEvent.AddListener(DisableAndroidButtons);

        ClosePopupEvent = new UnityEvent();
        ClosePopupEvent.AddListener(EnableAndroidButtons);

        StartCoroutine(DustCrossfadeCoroutine());

        // The open and closed social positions are only filled in once this coroutine has passed
        // its first frame.
        StartCoroutine(InitSocialRectCoroutine());
	}
	
	void Update () 
	{
		// Leaving page 2 (options) saves the slider volumes. The check uses the previous page, so
		// it fires once per departure rather than every frame.
		if (pageLastFrame == 2 && ScrollingScript.CurrentPage != 2)
		{
			OptionsController.SaveCurrentSettings();
		}

        // Fires only on the frame the credits page (1) becomes current.
        if (pageLastFrame != 1 && ScrollingScript.CurrentPage == 1)
        {
            AchievementManager.Singleton.UnlockAchievement(DBSAchievement.LookAtCredits);
        }

        // Leaving page 3 slides the social tab shut, so it is closed the next time that page is
        // shown.
        if (pageLastFrame == 3 && ScrollingScript.CurrentPage != 3)
        {
            SetSocialTab(false);
        }

        // Arriving at page 4 lets the pack screen play any unseen unlock animations.
        if (pageLastFrame != 4 && ScrollingScript.CurrentPage == 4)
        {
            PackSelectScript.LookAtThisScreen();
        }

        // Must come after every transition check above, since they all compare against the old
        // value.
        pageLastFrame = ScrollingScript.CurrentPage;

		// Pages are numbered from 1 and circles from 0, so page 3 lights PageCircles[2].
		UpdatePageSprites(ScrollingScript.CurrentPage - 1);

        if (androidButtonsEnabled)
        {
            // Back quits the app from the main menu; Menu jumps to the options page.
            if (Utilities.GetAndroidBack())
            {
                Application.Quit();
            }
            else if (Utilities.GetAndroidMenu())
            {
                PressOptions();
            }
        }
	}

    void InitPlatformSignInButtons()
    {
        Sprite gameCenterImage = AchievementManager.Singleton.GetPlatformImage();
        SignInSocialButton.image.sprite = gameCenterImage;
        SignInMenuButton.image.sprite = gameCenterImage;
    }

    public void RefreshLanguage()
    {
        CreditsBannerText.text = LocalizationManager.GetString(DBSString.MainMenuCreditsTitle);
        OptionsBannerText.text = LocalizationManager.GetString(DBSString.MainMenuOptionsTitle);
        LegalStuffButtonText.text = LocalizationManager.GetString(DBSString.MainMenuLegalStuffButton);
    }

	/// <summary>
	/// Hides every indicator, then shows the one at the given index. A null array, or an index at
	/// or past its length, only logs an error and leaves the circles unchanged.
	/// </summary>
	private void UpdatePageSprites(int page)
	{
		if (PageCircles == null)
		{
			Debug.LogError("PageCircles is null");
			return;
		}
		
		if (PageCircles.Length <= page)
		{
			Debug.LogError("can't access element " + page + " of page circles because it has length " + PageCircles.Length);
			return;
		}
		
		foreach (Image pageCircle in PageCircles)
		{
			pageCircle.enabled = false;
		}
		
		PageCircles[page].enabled = true;
	}

    /// <summary>
    /// Runs for the life of the component, fading the two dust images in opposite phase on a
    /// 5-second sine cycle so their alphas always add up to 1.
    /// </summary>
    IEnumerator DustCrossfadeCoroutine()
    {
        Color color1 = DustCloud1.color;
        Color color2 = DustCloud2.color;
        float time = 0f;

        float cyclePeriodSecs = 5f;

        while (true)
        {
            float sinResult = Mathf.Sin(time / cyclePeriodSecs * 2f * Mathf.PI);

            // Maps sine's -1..1 range to 0..1. At 0 s both alphas are 0.5; at 1.25 s cloud 1 is 1
            // and cloud 2 is 0; at 3.75 s the reverse.
            float normalizedResult = ((sinResult + 1f) / 2f);

            color1.a = normalizedResult;
            color2.a = 1f - normalizedResult;

            DustCloud1.color = color1;
            DustCloud2.color = color2;

            yield return null;

            time += Time.deltaTime;
            // Wrapping keeps time small. The sine has the same value one period later, so the fade
            // never jumps.
            if (time > cyclePeriodSecs)
            {
                time -= cyclePeriodSecs;
            }
        }
    }

	public void PressPlay()
	{
		Debug.Log ("pressed play");
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        // Page 4 is the pack selection page, whose arrival Update handles.
        ScrollingScript.GoToPage(4);
    }

	public void PressOptions()
	{
		Debug.Log ("pressed options");
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        // Page 2 is the options page; leaving it later saves the sliders.
        ScrollingScript.GoToPage(2);
    }

    public void PressSocial()
    {
        Debug.Log("pressed social");
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        AchievementManager.Singleton.UnlockAchievement(DBSAchievement.OpenSocial);

        if (isSocialOpen)
        {
            SetSocialTab(false);
        }
        else
        {
            SetSocialTab(true);
        }
    }

    /// <summary>
    /// Stops any slide in progress so two coroutines never pull SocialRect toward different
    /// targets; the new slide starts from wherever the old one stopped. isSocialOpen changes at
    /// once, before the motion finishes.
    /// </summary>
    void SetSocialTab(bool open)
    {
        if (currentSocialCoroutine != null)
        {
            StopCoroutine(currentSocialCoroutine);
        }

        if (open)
        {
            currentSocialCoroutine = SetSocialRectTargetCoroutine(socialRectOpenLocalPosition);
            StartCoroutine(currentSocialCoroutine);

            isSocialOpen = true;
        }
        else
        {
            currentSocialCoroutine = SetSocialRectTargetCoroutine(socialRectClosedLocalPosition);
            StartCoroutine(currentSocialCoroutine);

            isSocialOpen = false;
        }
    }

    public void PressLegal()
    {
        Debug.Log("pressed legal");
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

        string legalNoticesText = "FBI Anti-Piracy Warning: Unauthorized\ncopying is punishable under federal law.\n\nDust Bunny Sweep! Is a registered\ntrademark of Alex Morgan and\nSam Rivera\n\n© 2016 Alex Morgan and\nSam Rivera";

        // The popup receives the open and close events, which pause Android key handling while it
        // is shown.
        GenericTextBoxController.PopUpLegalText(legalNoticesText, OpenPopupEvent, ClosePopupEvent);
    }

    /// <summary>
    /// Waits one frame before reading SocialRect. It then treats the rect's current spot as closed
    /// and one rect height higher as open: a closed y of -300 with height 200 gives an open y of
    /// -100.
    /// </summary>
    IEnumerator InitSocialRectCoroutine()
    {
        yield return null;

        socialRectClosedLocalPosition = SocialRect.transform.localPosition;
        socialRectOpenLocalPosition = socialRectClosedLocalPosition;
        socialRectOpenLocalPosition.y = socialRectClosedLocalPosition.y + SocialRect.rect.height;
    }

    /// <summary>
    /// Eases only y toward the target, covering Time.deltaTime × 10 of the remaining gap each frame
    /// (about a sixth at 60 fps). It stops once within 0.1 units and then snaps exactly onto the
    /// target.
    /// </summary>
    IEnumerator SetSocialRectTargetCoroutine(Vector3 target)
    {
        // Only the very first slide is delayed, by five frames; the flag is cleared once that wait
        // has passed.
        if (firstSocialAnimation)
        {
            for (int i = 0; i < 5; i++)
            {
                yield return null;
            }
        }

        firstSocialAnimation = false;

        bool moving = true;
        while (moving)
        {
            Vector3 pos = SocialRect.transform.localPosition;

            float y = Mathf.Lerp(SocialRect.transform.localPosition.y, target.y, Time.deltaTime * 10f);

            pos.y = y;

            SocialRect.transform.localPosition = pos;

            yield return null;

            // Distance uses all three axes, but both targets come from the rect's own position
            // with only y changed, so only y differs.
            float dist = Vector3.Distance(SocialRect.transform.localPosition, target);

            if (dist < 0.1f)
            {
                moving = false;
            }
        }

        SocialRect.transform.localPosition = target;
    }

    void DisableAndroidButtons()
    {
        androidButtonsEnabled = false;
    }

    void EnableAndroidButtons()
    {
        androidButtonsEnabled = true;
    }

    public void PressFacebook()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        GameAnalytics.NewDesignEvent("Menu:Facebook:Clicked");
        Application.OpenURL("https://www.facebook.com/ExampleGamePage");
    }

    public void PressTwitter()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        GameAnalytics.NewDesignEvent("Menu:Twitter:Clicked");
        Application.OpenURL("https://twitter.com/ExampleGamePage");
    }

    public void PressSignIn()
    {
        AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
        GameAnalytics.NewDesignEvent("Menu:MainMenuLogin:Clicked");

        // When already signed in, this shows the achievement manager's UI; otherwise it starts
        // sign-in.
        if (AchievementManager.Singleton.IsAuthenticated())
        {
            AchievementManager.Singleton.ShowUI();
        }
        else
        {
            AchievementManager.Singleton.Authenticate();
        }
        
    }
}
