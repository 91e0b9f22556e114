/*
 * Drives the end-of-level panel. It shows one of three dust tiers, each a set of bunny, puff,
 * message and background images, reveals the shines one at a time with sounds, and records the
 * player's pick in CurrentChoice. ResetMenu redraws the tier and uses OfferPurchase to choose
 * between the play button and the key button. PlayAnimation calls ResetMenu and then starts the
 * staged shine reveal. The key button opens a purchase popup whose open and close events switch a
 * flag that gates the Android back key, and a successful purchase advances the same way as the
 * play button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

public class FinishLevelScreenController : MonoBehaviour 
{
	#region Public Members

	/// <summary>
	/// Values the button handlers write to CurrentChoice. None means no pick yet, and ResetMenu
	/// sets the choice back to None.
	/// </summary>
	public enum Choice {
		None,
		RestartLevel,
		UndoMove,
		NextLevel
	}

	/// <summary>
	/// The Range attribute limits only the Inspector slider. UpdateDustUI draws any value other
	/// than 1 or 2 as the third tier, while BunnyAppearCoroutine reveals no shine for 0.
	/// </summary>
	[Range(1, 3)]
	public int DustCollected;

	/// <summary>
	/// When true, MoveToNextLevel loads the level select scene instead of setting CurrentChoice to
	/// NextLevel.
	/// </summary>
	public bool IsLastLevel {get; set;}
	/// <summary>
	/// Read by ResetMenu: true shows the key button and its glow in place of the play button.
	/// </summary>
	public bool OfferPurchase {get; set;}

	/// <summary>
	/// Set by the button handlers and cleared to None by ResetMenu; nothing in this class reads it
	/// back.
	/// </summary>
	public Choice CurrentChoice {get; set;}

	public GameObject PlayButton;
	public GameObject KeyButton;
	public GameObject KeyButtonGlow;
	public GameObject UndoButton;
	public GameObject RestartButton;
	public GameObject UnlockRow;

	public Button BuyButton;

	public Image BigBunny_1;
	public Image BigBunny_2;
	public Image BigBunny_3;
	public Image BunnyBackground;
	public Image Puff_L;
	public Image Puff_R;
	public Image Puff_C;
	public Image Shine_L;
	public Image Shine_R;
	public Image Shine_C;
	public Image Shine_L_Blue;
	public Image Shine_C_Blue;

	public Image WinMessage_12;
	public Image WinMessage_3;
	public Text WinText_12;
	public Text WinText_3;

	public Text TextNoMoreAds;
	public Text TextAndSweetBonuses;
	public Text TextBuyButton;

	public Image Background_12;
	public Image Background_3;
	#endregion

	#region Unity Methods

	/// <summary>
	/// ResetMenu runs before the popup events exist, and UnlockClicked passes these events on, so
	/// they are only set once Start has run. Each event gets one listener that switches
	/// androidButtonsEnabled, which keeps the back key from choosing undo while the popup is open.
	/// </summary>
	private void Start()
	{
		ResetMenu();
		
		openPopupEvent = new UnityEvent();
		openPopupEvent.AddListener(DisableAndroidButtons);
		
		closePopupEvent = new UnityEvent();
		closePopupEvent.AddListener(EnableAndroidButtons);
	}

	/// <summary>
	/// Runs on every enable and caches the components the buy menu coroutines scale. It also puts
	/// the key button back to its large scale and both buttons back to interactable, because
	/// disabling the object stops a scale coroutine partway through.
	/// </summary>
	private void OnEnable()
	{
		keyButtonRect = KeyButton.GetComponent<RectTransform>();
		keyButtonComponent = KeyButton.GetComponent<Button>();
		unlockRowRect = UnlockRow.GetComponent<RectTransform>();

		keyButtonRect.localScale = keyButtonMaxScale;
		keyButtonComponent.interactable = true;
		BuyButton.interactable = true;

		// The texts are fetched again from LocalizationManager on each enable.
		WinText_12.text = LocalizationManager.GetString(DBSString.LevelFinishGoodJob);
		WinText_3.text = LocalizationManager.GetString(DBSString.LevelFinishCleanSweep);
		TextNoMoreAds.text = LocalizationManager.GetString(DBSString.LevelFinishNoMoreAds);
		TextAndSweetBonuses.text = LocalizationManager.GetString(DBSString.LevelFinishSweetBonuses);
		TextBuyButton.text = LocalizationManager.GetString(DBSString.LevelFinishBuy);
	}

	/// <summary>
	/// Puts the panel in its starting layout: tier images redrawn, play or key button chosen by
	/// OfferPurchase, unlock row hidden, undo and restart shown, buy menu flag cleared. Syncing
	/// _debugLastDustCollected first stops Update from redrawing the same tier on the next frame.
	/// </summary>
	public void ResetMenu()
	{
		CurrentChoice = Choice.None;
		_debugLastDustCollected = DustCollected;
		UpdateDustUI(showBunnyBackground: false);
		PlayButton.gameObject.SetActive(!OfferPurchase);
		KeyButton.gameObject.SetActive(OfferPurchase);
		KeyButtonGlow.gameObject.SetActive(OfferPurchase);
		UnlockRow.gameObject.SetActive(false);
		UndoButton.gameObject.SetActive(true);
		RestartButton.gameObject.SetActive(true);
		isAdMenuShowing = false;
	}

	private void Update ()
	{
		// These should probably be done via event classes but were done quickly instead
		if (_debugLastDustCollected != DustCollected) {
			// Storing the new value first makes the redraw happen once per change instead of on
			// every frame.
			_debugLastDustCollected = DustCollected;
			UpdateDustUI(showBunnyBackground: true);
		}

		// The back key acts as undo only while no purchase popup is open.
		if (androidButtonsEnabled && Utilities.GetAndroidBack()) {
			UndoClicked();
		}
	}

	#endregion

	#region UI Dust Methods

	public void PlayAnimation() 
	{
		ResetMenu();
		StartCoroutine(BunnyAppearCoroutine());
	}

	/// <summary>
	/// After 0.15 s it shows the centre shine, 0.45 s later the left one, and after another 0.45 s
	/// the right one, stopping at the dust count. The non-blue shines are used only when the count
	/// is 3. Example: DustCollected 2 gives the blue centre shine with Dirt1, then 0.45 s later the
	/// blue left shine with Dirt12, and no right shine.
	/// </summary>
	private IEnumerator BunnyAppearCoroutine() 
	{
		yield return new WaitForSeconds(0.15f);

		if (DustCollected >= 1) {
			if (DustCollected == 3) {
				StartCoroutine(FadeShineCoroutine(Shine_C));
			} else {
				StartCoroutine(FadeShineCoroutine(Shine_C_Blue));
			}
			AudioManager.Singleton.PlaySound(AudioManager.Singleton.Dirt1);
			yield return new WaitForSeconds(0.45f);
		}

		if (DustCollected >= 2) {
			if (DustCollected == 3) {
				StartCoroutine(FadeShineCoroutine(Shine_L));
			} else {
				StartCoroutine(FadeShineCoroutine(Shine_L_Blue));
			}
			AudioManager.Singleton.PlaySound(AudioManager.Singleton.Dirt12);
			yield return new WaitForSeconds(0.45f);
		}

		if (DustCollected >= 3) {
			StartCoroutine(FadeShineCoroutine(Shine_R));
			AudioManager.Singleton.PlaySound(AudioManager.Singleton.Dirt123);
		}

		yield break;
	}

	/// <summary>
	/// Fades alpha from 0 to 1 over 0.2 s and keeps the image's RGB. Time advances after the yield,
	/// so the first frame draws alpha 0. The final assignment leaves the image fully opaque even
	/// when the last frame overshoots 0.2 s.
	/// </summary>
	private IEnumerator FadeShineCoroutine(Image image)
	{
		image.enabled = true;
		Color imageColor = image.color;
		float time = 0.0f;

		while (time < 0.2f) {
			imageColor.a = Mathf.Lerp(0.0f, 1.0f, time / (0.2f));
			image.color = imageColor;
			yield return null;

			time += Time.deltaTime;
		}

		imageColor.a = 1.0f;
		image.color = imageColor;
	}

	/// <summary>
	/// Hides every tier image so that UpdateDustUI can enable exactly one set.
	/// </summary>
	private void ResetAllImages() 
	{
		BigBunny_1.enabled = false;
		BigBunny_2.enabled = false;
		BigBunny_3.enabled = false;

		Puff_L.enabled = false;
		Puff_R.enabled = false;
		Puff_C.enabled = false;
		
		Shine_L.enabled = false;
		Shine_R.enabled = false;
		Shine_C.enabled = false;
		Shine_L_Blue.enabled = false;
		Shine_C_Blue.enabled = false;

		WinMessage_12.enabled = false;
		WinMessage_3.enabled = false;
		WinText_12.enabled = false;
		WinText_3.enabled = false;

		Background_12.enabled = false;
		Background_3.enabled = false;
	}

	/// <summary>
	/// Updates the images that represent dust collected.
	/// </summary>
	private void UpdateDustUI(bool showBunnyBackground)
	{
		ResetAllImages();

		// Tier 1 shows only the centre puff and tier 2 adds the left puff; both use the _12
		// message, text and background. The last branch adds the right puff and switches to the _3
		// images.
		if (DustCollected == 1) {
			BigBunny_1.enabled = true;
			Puff_C.enabled = true;
			WinMessage_12.enabled = true;
			WinText_12.enabled = true;
			Background_12.enabled = true;
		}
		else if (DustCollected == 2) {
			BigBunny_2.enabled = true;
			Puff_L.enabled = true;
			Puff_C.enabled = true;
			WinMessage_12.enabled = true;
			WinText_12.enabled = true;
			Background_12.enabled = true;
		}
		else {
			BigBunny_3.enabled = true;
			Puff_L.enabled = true;
			Puff_R.enabled = true;
			Puff_C.enabled = true;
			WinMessage_3.enabled = true;
			WinText_3.enabled = true;
			Background_3.enabled = true;
		}
	}

	#endregion

	#region Menu Button Methods
	
	/// <summary>
	/// Update also calls this for the Android back key. Unlike the other handlers, it plays no
	/// sound.
	/// </summary>
	public void UndoClicked()
	{  
		CurrentChoice = Choice.UndoMove;
	}

	public void RestartClicked() 
	{
		AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

		CurrentChoice = Choice.RestartLevel;
	}

	public void PlayClicked() 
	{
		AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

		MoveToNextLevel();
	}

	/// <summary>
	/// On the last level it moves to the next pack when one exists, or flags the coming-soon screen
	/// when none does, and in both cases loads Level_Select directly. Example: pack index 2 with
	/// TotalPacks 3 gives 3 &lt; 3, which is false, so the coming-soon flag is set.
	/// </summary>
	private void MoveToNextLevel()
	{
		if (IsLastLevel) {
			bool hasMorePacks = Globals.CurrentLevelPackIndex + 1 < GameState.TotalPacks;
			if (hasMorePacks) {
				Globals.SetCurrentPackIndex(Globals.CurrentLevelPackIndex + 1);
			}
			else {
				LevelSelectController.ShowComingSoonScreen = true;
			}
			Globals.LoadNextScene("Level_Select");
		}
		else {
			CurrentChoice = Choice.NextLevel;
		}
	}

	/// <summary>
	/// If isAdMenuShowing is set, this shrinks the unlock row away; otherwise it opens the purchase
	/// popup.
	/// </summary>
	public void KeyButtonClicked() 
	{
		AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

		if (isAdMenuShowing) {
			RevertUnlock();
		}
		else {
			UnlockClicked();
		}
	}

	private void UnlockClicked()
	{
		// Passes the events built in Start, so the popup can switch androidButtonsEnabled off and
		// on. OnBuyPatronPackSuccess is passed as the callback that advances after a purchase.
		PurchasePopup.PopUpPurchase(OnBuyPatronPackSuccess, openPopupEvent, closePopupEvent);
	}

	/// <summary>
	/// The flag is cleared at once while the closing animation still runs. The coroutine locks the
	/// key button before its first yield, so a second click cannot land mid-animation.
	/// </summary>
	private void RevertUnlock()
	{
		StartCoroutine(BuyMenuStopCoroutine());
		isAdMenuShowing = false;
	}

	/// <summary>
	/// Shows the unlock row and hides undo, restart and the glow. Over 0.25 s it then shrinks the
	/// key button from scale 3.5 to 1 and grows the row from 0 to 1. Both buttons stay locked until
	/// the final scales are set.
	/// </summary>
	private IEnumerator BuyMenuStartCoroutine() 
	{
		float maxTime = 0.25f;
		float time = 0;

		UnlockRow.SetActive(true);
		UndoButton.SetActive(false);
		RestartButton.SetActive(false);
		KeyButtonGlow.SetActive(false);
		keyButtonComponent.interactable = false;
		BuyButton.interactable = false;

		while (time < maxTime) {
			keyButtonRect.localScale = Vector3.Lerp(keyButtonMaxScale, keyButtonMinScale, time / maxTime);
			unlockRowRect.localScale = Vector3.Lerp(unlockRowMinScale, unlockRowMaxScale, time / maxTime);
			yield return null;
			
			time += Time.deltaTime;
		}

		keyButtonRect.localScale = keyButtonMinScale;
		unlockRowRect.localScale = unlockRowMaxScale;
		keyButtonComponent.interactable = true;
		BuyButton.interactable = true;
	}

	/// <summary>
	/// Reverses the opening animation over 0.25 s. Undo, restart and the glow come back only after
	/// the row has fully shrunk.
	/// </summary>
	private IEnumerator BuyMenuStopCoroutine() 
	{
		keyButtonComponent.interactable = false;
		BuyButton.interactable = false;

		float maxTime = 0.25f;
		float time = 0;
		
		while (time < maxTime) {
			keyButtonRect.localScale = Vector3.Lerp(keyButtonMinScale, keyButtonMaxScale, time / maxTime);
			unlockRowRect.localScale = Vector3.Lerp(unlockRowMaxScale, unlockRowMinScale, time / maxTime);
			yield return null;
			
			time += Time.deltaTime;
		}
		
		keyButtonRect.localScale = keyButtonMaxScale;
		unlockRowRect.localScale = unlockRowMinScale;
		keyButtonComponent.interactable = true;
		BuyButton.interactable = true;

		UnlockRow.SetActive(false);
		UndoButton.SetActive(true);
		RestartButton.SetActive(true);
		KeyButtonGlow.SetActive(true);
	}

	/// <summary>
	/// Sends a GameAnalytics design event before asking IAPManager to buy. Only
	/// OnBuyPatronPackSuccess is passed, so advancing depends on IAPManager calling it.
	/// </summary>
	public void BuyClicked()
	{
		Debug.Log("clicked buy");
		AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);

		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Menu:LevelEndPatron:Clicked");

		IAPManager.Singleton.BuyPatronPack(OnBuyPatronPackSuccess);
	}

	/// <summary>
	/// Shared by the popup and the buy button routes. It advances exactly like the play button,
	/// including the last-level scene load.
	/// </summary>
	private void OnBuyPatronPackSuccess()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Menu:LevelEndPatron:Success");
		MoveToNextLevel();
	}

	#endregion

	private void DisableAndroidButtons()
	{
		androidButtonsEnabled = false;
	}

	private void EnableAndroidButtons()
	{
		androidButtonsEnabled = true;
	}
	#region Private Members

	/// <summary>
	/// The last DustCollected value drawn; Update compares against it to detect changes.
	/// </summary>
	private int _debugLastDustCollected;

	/// <summary>
	/// The key button scales between 3.5 when the buy menu is closed and 1 when it is open. The
	/// unlock row scales between 0 and 1, and z stays at 1 throughout.
	/// </summary>
	private Vector3 keyButtonMaxScale = new Vector3(3.5f, 3.5f, 1f);
	private Vector3 keyButtonMinScale = new Vector3(1f, 1f, 1f);
	private Vector3 unlockRowMaxScale = new Vector3(1f, 1f, 1f);
	private Vector3 unlockRowMinScale = new Vector3(0f, 0f, 1f);

	private RectTransform keyButtonRect;
	private Button keyButtonComponent;
	private RectTransform unlockRowRect;

	/// <summary>
	/// True while the buy menu is open; it decides what KeyButtonClicked does.
	/// </summary>
	private bool isAdMenuShowing = false;

	private UnityEvent openPopupEvent;
	private UnityEvent closePopupEvent;

	/// <summary>
	/// Starts true and is switched by the purchase popup's events. Update checks it before treating
	/// the back key as undo.
	/// </summary>
	private bool androidButtonsEnabled = true;

	#endregion
}
