/*
 * Shows a purchase popup loaded from a Resources prefab, fills its texts from localization, and
 * blocks the rest of the UI while it is open. One frame after creation it disables every other
 * ScrollRect, Button and Slider, remembering each one's enabled state, and turns off the Android
 * buttons. Closing restores those states and destroys the popup. A successful purchase through
 * IAPManager closes the popup and then calls the caller's success delegate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK;
using UnityEngine.UI;
using UnityEngine.Events;

public class PurchasePopup : MonoBehaviour {

	private const string PrefabPathPurchase = "RealTimePrefabs/PurchasePopup";

	public Button CloseButton;
	public Button PurchaseButton;

	public Text BuyButtonText;
	public Text BulletPointLevels;
	public Text BulletPointMechanics;
	public Text BulletPointSkins;

	private IAPManager.PurchaseSuccessDelegate successDelegate;
	private UnityEvent onOpenEvent;
	private UnityEvent onCloseEvent;
	/// <summary>
	/// Maps each disabled UI component to its enabled state before the popup opened.
	/// </summary>
	private Dictionary<MonoBehaviour, bool> monoBehaviourDict = new Dictionary<MonoBehaviour, bool>();

	/// <summary>
	/// Returns null if the pack is already owned, or if the prefab or its PurchasePopup component
	/// cannot be found. Null open and close events leave the fields unset.
	/// </summary>
	public static PurchasePopup PopUpPurchase(IAPManager.PurchaseSuccessDelegate successDel, UnityEvent onOpen, UnityEvent onClose)
	{
		if (IAPManager.Singleton.DoWeOwnPatronPack ()) {
			Debug.LogError ("we already own patron pack but we were able to open the purchase popup");
			return null;
		}

		GameObject prefab = Resources.Load<GameObject>(PrefabPathPurchase);

		GameObject go = Instantiate(prefab) as GameObject;
		if (go == null) {
			Debug.LogError (string.Format ("Cannot load text box resource [{0}]", PrefabPathPurchase));
			return null;
		}

		PurchasePopup purchasePopUp = go.GetComponent<PurchasePopup> ();
		if (purchasePopUp == null) {
			Debug.LogError ("Could not find PurchasePopup component in loaded prefab.");
			return null;
		}

		purchasePopUp.BuyButtonText.text = LocalizationManager.GetString (DBSString.PurchasePopupBuyButton);
		purchasePopUp.BulletPointLevels.text = LocalizationManager.GetString (DBSString.PurchasePopupLevels);
		purchasePopUp.BulletPointMechanics.text = LocalizationManager.GetString (DBSString.PurchasePopupMechanics);
		purchasePopUp.BulletPointSkins.text = LocalizationManager.GetString (DBSString.PurchasePopupSkins);

		purchasePopUp.successDelegate = successDel;
		if (onOpen != null) {
			purchasePopUp.onOpenEvent = onOpen;
		}
		if (onClose != null) {
			purchasePopUp.onCloseEvent = onClose;
		}

		// The disable pass runs on the next frame, not during this call.
		purchasePopUp.PopUpOneFrameLater ();
		return purchasePopUp;
	}

	void PopUpOneFrameLater()
	{
		StartCoroutine (PopUpOneFrameLater_Coroutine ());
	}

	IEnumerator PopUpOneFrameLater_Coroutine()
	{
		yield return null;
		DisableAllThings ();
	}

	private void Update()
	{
		// The Android back button is treated as clicking close.
		if (Utilities.GetAndroidBackPopup ()) {
			ClickClose ();
		}
	}

	private void Close()
	{
		Debug.Log ("close called");
		EnableAllThings ();
		Destroy (gameObject);
	}

	void DisableAllThings()
	{
		MonoBehaviour[] scrollers = FindObjectsOfType<ScrollRect> ();
		MonoBehaviour[] buttons = FindObjectsOfType<Button> ();
		MonoBehaviour[] sliders = FindObjectsOfType<Slider> ();

		List<MonoBehaviour> allThings = scrollers.ToList ();
		allThings.AddRange (buttons);
		allThings.AddRange (sliders);


		// Cleared so each opening records fresh states. The popup's own close and purchase buttons
		// are skipped so they stay usable.
		monoBehaviourDict.Clear ();
		foreach (MonoBehaviour thing in allThings) {
			if (thing == CloseButton || thing == PurchaseButton) {
				continue;
			}
			monoBehaviourDict.Add (thing, thing.enabled);
			thing.enabled = false;
		}

		if (onOpenEvent != null) {
			onOpenEvent.Invoke ();
		}

		Utilities.AndroidButtonsEnabled = false;
	}

	void EnableAllThings()
	{
		Utilities.AndroidButtonsEnabled = true;
		if (onCloseEvent != null) {
			onCloseEvent.Invoke ();
		}

		foreach (KeyValuePair<MonoBehaviour, bool> kvp in monoBehaviourDict) {
			// Restores each recorded state rather than enabling everything, so components that
			// were already disabled stay disabled.
			kvp.Key.enabled = kvp.Value;
		}
	}

	public void ClickClose()
	{
		Debug.Log ("clicked close from purchase popup");
		AudioManager.Singleton.PlaySoundPitchVariant (AudioManager.Singleton.MenuButton);
		GameAnalytics.NewDesignEvent("Menu:PurchasePopupCloseButton:Clicked");

		Close ();
	}

	public void ClickPurchase()
	{
		Debug.Log ("clicked purchase from purchase popup");
		GameAnalytics.NewDesignEvent("Menu:PurchasePopupBuyButton:Clicked");
		AudioManager.Singleton.PlaySoundPitchVariant (AudioManager.Singleton.MenuButton);

		if (IAPManager.Singleton.DoWeOwnPatronPack ()) {
			Debug.LogError ("we already own patron pack but we were able to click buy");
			return;
		}

		IAPManager.Singleton.BuyPatronPack (InternalSuccessDelegate);
	}

	/// <summary>
	/// Closes first, so the UI is restored before the caller's delegate runs.
	/// </summary>
	void InternalSuccessDelegate()
	{
		Close ();
		successDelegate ();
	}
}
