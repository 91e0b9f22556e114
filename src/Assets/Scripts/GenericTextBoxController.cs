/*
 * Shows a modal text box loaded from a Resources prefab. Static helpers create a plain message, a
 * legal text with FBIImage shown, a beta feedback variant, and wallpaper instructions with a
 * continue button. Each helper calls PopUpTextBox, which hides the extras, stores the text and
 * events, and opens the box one frame later; the helper then turns its own extra back on. While
 * the box is open, it disables the other ScrollRects, Buttons and Sliders in the scene and
 * restores their earlier state on Close.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;

public class GenericTextBoxController : MonoBehaviour
{
	/// <summary>
	/// Path inside a Resources folder, as passed to Resources.Load.
	/// </summary>
	private const string PrefabPath = "RealTimePrefabs/GenericTextBox";

	#region Public Members

	public Image MainImage;
	public Text MainText;
	public Button CloseButton;
	public GameObject BetaFeedbackButton;
	public Image FBIImage;
	/// <summary>
	/// PopUpTextBox replaces these events only when given non-null arguments, so the prefab's own
	/// events remain otherwise.
	/// </summary>
	public UnityEvent OnOpen;
	public UnityEvent OnClose;
	public GameObject WallpaperContinueButton;
	public UnityEvent OnWallpaperContinue;

	/// <summary>
	/// Copied into MainText in Start, which runs after PopUpTextBox has set it.
	/// </summary>
	[TextArea(3, 10)]
	public string Text;

	#endregion

	#region Static Methods

	public static GenericTextBoxController PopUpTextBox(string text)
	{
		return PopUpTextBox(text, null, null);
	}

	/// <summary>
	/// Boxes created here are marked destroyOnClose, so Close removes the whole object. A box
	/// placed directly in a scene keeps false and is only hidden.
	/// </summary>
	public static GenericTextBoxController PopUpTextBox(string text, UnityEvent onOpen, UnityEvent onClose)
	{
		GameObject prefabGO = Resources.Load<GameObject>(PrefabPath);
		GameObject instanceGO = (GameObject)Instantiate(prefabGO);
		if (instanceGO == null) {
			Debug.LogError((string.Format("Cannot load text box resource [{0}]", PrefabPath)));
			return null;
		}

		GenericTextBoxController tb = instanceGO.GetComponent<GenericTextBoxController>();
		if (tb == null) {
			Debug.LogError("Could not find GenericTextBoxController component in loaded prefab.");
			return null;
		}

		tb.Text = text;
		tb.destroyOnClose = true;

		Image fbiImage = tb.FBIImage;
		if (fbiImage == null) {
			Debug.LogError("Could not find the FBI warning image.");
		}
		else {
			fbiImage.enabled = false;
		}

		GameObject feedbackButton = tb.BetaFeedbackButton;
		if (feedbackButton == null) {
			Debug.LogError("Could not find the beta feedback button.");
		}
		else {
			feedbackButton.SetActive(false);
		}

		GameObject wallpaperButton = tb.WallpaperContinueButton;
		if (wallpaperButton == null) {
			Debug.LogError("Could not find the wallpaper continue button.");
		}
		else {
			wallpaperButton.SetActive(false);
		}

		if (onOpen != null) {
			tb.OnOpen = onOpen;
		}

		if (onClose != null) {
			tb.OnClose = onClose;
		}

		// The open waits one frame. By then Start has copied Text and hidden MainImage, and PopUp
		// shows it again; opening at once would let Start hide it afterwards.
		tb.PopUpOneFrameLater();

		return tb;
	}

	/// <summary>
	/// Same as PopUpTextBox, but turns FBIImage back on after the base call hid it.
	/// </summary>
	public static GenericTextBoxController PopUpLegalText(string text, UnityEvent onOpen, UnityEvent onClose)
	{
		GenericTextBoxController tb = PopUpTextBox(text, onOpen, onClose);
		Image fbiImage = tb.FBIImage;
		if (fbiImage == null) {
			Debug.LogError("Could not find the FBI warning image.");
		}
		else {
			fbiImage.enabled = true;
		}
		return tb;
	}

	/// <summary>
	/// Turns on the feedback button, which the base call had just deactivated.
	/// </summary>
	public static GenericTextBoxController PopUpBetaFeedback(string text)
	{
		GenericTextBoxController tb = PopUpTextBox(text);
		GameObject feedbackButton = tb.BetaFeedbackButton;
		if (feedbackButton == null) {
			Debug.LogError("Could not find the beta feedback button.");
		}
		else {
			if (feedbackButton.activeSelf)
				Debug.LogWarning("FEEDBACK ISSUE");
			feedbackButton.SetActive(true);
		}
		return tb;
	}

	/// <summary>
	/// The text comes from LocalizationManager rather than from the caller. onContinue is stored
	/// after the base call returns.
	/// </summary>
	public static GenericTextBoxController PopUpWallpaperInstructions(UnityEvent onOpen, UnityEvent onClose, UnityEvent onContinue)
	{
		string text = LocalizationManager.GetString(DBSString.WallpaperInstructions);
		GenericTextBoxController tb = PopUpTextBox(text, onOpen, onClose);
		GameObject contButton = tb.WallpaperContinueButton;
		if (contButton == null) {
			Debug.LogError("Could not find the wallpaper continue button.");
		}
		else {
			contButton.SetActive(true);
			Text buttonText = contButton.GetComponentInChildren<Text>();
			if (buttonText != null) {
				buttonText.text = LocalizationManager.GetString(DBSString.GenericTextBoxContinue);
			}
			else {
				Debug.LogError("wallpaper continue button text was null");
			}
		}

		tb.OnWallpaperContinue = onContinue;
		return tb;
	}

	/// <summary>
	/// Runs the continue event first, then Close, which restores the controls and fires OnClose.
	/// </summary>
	public void ClickWallpaperContinue()
	{
		if (OnWallpaperContinue != null) {
			OnWallpaperContinue.Invoke();
		}
		Close();
	}

	private void PopUpOneFrameLater()
	{
		StartCoroutine(PopUpOneFrameLater_Coroutine());
	}

	private IEnumerator PopUpOneFrameLater_Coroutine()
	{
		yield return null;
		PopUp();
	}

	#endregion

	#region Monobehaviour Methods

	private void Start()
	{
		MainText.text = Text;
		MainImage.gameObject.SetActive(false);
	}

	private void Update()
	{
		// The Android back key closes the box through the same path as the close button.
		if (Utilities.GetAndroidBackPopup()) {
			Close();
		}
	}

	#endregion

	#region Instanced Method

	/// <summary>
	/// Shows the panel, localises the close button's label, and then disables the other controls
	/// and fires OnOpen.
	/// </summary>
	public void PopUp()
	{
		MainImage.gameObject.SetActive(true);
		Text closeButtonText = CloseButton.GetComponentInChildren<Text>();
		if (closeButtonText != null) {
			closeButtonText.text = LocalizationManager.GetString(DBSString.GenericTextBoxClose);
		}
		else {
			Debug.LogError("close button text was null");
		}
		DisableAllThings();
	}

	public void Close()
	{
		MainImage.gameObject.SetActive(false);
		AudioManager.Singleton.PlaySoundPitchVariant(AudioManager.Singleton.MenuButton);
		EnableAllThings();
		if (destroyOnClose) {
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Clears monoBehaviourDict before filling it, so only the latest open is remembered. The box's
	/// own close, feedback and continue buttons are skipped so they stay usable. Each control's
	/// enabled state is saved before it is disabled, so a control that was already off stays off
	/// afterwards.
	/// </summary>
	private void DisableAllThings()
	{
		if (OnOpen != null) {
			OnOpen.Invoke();
		}
		Utilities.AndroidButtonsEnabled = false;
		MonoBehaviour[] scrollRects = FindObjectsOfType<ScrollRect>();
		MonoBehaviour[] buttons = FindObjectsOfType<Button>();
		MonoBehaviour[] sliders = FindObjectsOfType<Slider>();
		List<MonoBehaviour> monoBehaviourList = scrollRects.ToList();
		monoBehaviourList.AddRange(buttons);
		monoBehaviourList.AddRange(sliders);

		monoBehaviourDict.Clear();
		for (int i = 0; i < monoBehaviourList.Count; i++) {
			MonoBehaviour monoBehaviour = monoBehaviourList[i];
			if (monoBehaviour == CloseButton ||
				monoBehaviour.gameObject == BetaFeedbackButton ||
				monoBehaviour.gameObject == WallpaperContinueButton)
			{
				continue;
			}
			
			monoBehaviourDict.Add(monoBehaviour, monoBehaviour.enabled);
			monoBehaviour.enabled = false;
		}
	}

	/// <summary>
	/// Restores each saved control and turns Android buttons back on before OnClose runs.
	/// </summary>
	private void EnableAllThings()
	{
		foreach (KeyValuePair<MonoBehaviour, bool> kvp in monoBehaviourDict) {
			kvp.Key.enabled = kvp.Value;
		}
		Utilities.AndroidButtonsEnabled = true;
		
		if (OnClose != null) {
			OnClose.Invoke();
		}
	}

	#endregion

	#region Private Bindings

	/// <summary>
	/// Set only by PopUpTextBox; it decides whether Close destroys the object or just hides it.
	/// </summary>
	private bool destroyOnClose = false;
	/// <summary>
	/// Maps each disabled control to its earlier enabled state. DisableAllThings fills it and
	/// EnableAllThings reads it.
	/// </summary>
	private Dictionary<MonoBehaviour, bool> monoBehaviourDict = new Dictionary<MonoBehaviour, bool>();

	#endregion
}
