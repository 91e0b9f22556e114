/*
 * Shows a pack and level label such as "2 - 5" on the attached Text, either at once in TextColor
 * or faded in after a delay. Both setters stop any running fade first, so the latest call decides
 * the final colour.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LevelNumberText : MonoBehaviour {

	public Color TextColor;

	public int LevelNumber {get; private set;}
	public int PackNumber {get; private set;}

	public float WaitSeconds;
	public float FadeSeconds;

	private Text _myText;

	/// <summary>
	/// Looked up on first use and then cached.
	/// </summary>
	private Text MyText
	{
		get
		{
			if (_myText == null)
			{
				_myText = GetComponent<Text>();
			}
			return _myText;
		}
	}

	public void SetLevelNumber(int levelNumber, int packNumber)
	{
		LevelNumber = levelNumber;
		PackNumber = packNumber;
		MyText.text = string.Format("{0} - {1}", packNumber.ToString(), levelNumber.ToString());
		MyText.color = TextColor;
		StopAllCoroutines();
	}

	public void FadeInLevelNumber(int levelNumber, int packNumber)
	{
		LevelNumber = levelNumber;
		PackNumber = packNumber;
		MyText.text = string.Format("{0} - {1}", packNumber.ToString(), levelNumber.ToString());
		StopAllCoroutines();
		StartCoroutine(FadeInCoroutine());
	}

	/// <summary>
	/// Makes the text transparent at once, holds it for WaitSeconds, then raises alpha to
	/// TextColor's alpha over FadeSeconds. The final line sets the exact colour, because the loop
	/// ends one frame before time reaches FadeSeconds.
	/// </summary>
	private IEnumerator FadeInCoroutine()
	{
		Color curColor = TextColor;
		curColor.a = 0.0f;
		MyText.color = curColor;

		yield return new WaitForSeconds(WaitSeconds);

		float time = 0.0f;
		while (time < FadeSeconds) {
			curColor.a = Mathf.Lerp(0.0f, TextColor.a, time / (FadeSeconds));
			MyText.color = curColor;
			yield return null;

			time += Time.deltaTime;
		}

		MyText.color = TextColor;
	}
}
