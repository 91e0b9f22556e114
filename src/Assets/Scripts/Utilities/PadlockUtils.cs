/*
 * Builds the progress label shown on a locked pack's padlock and fades out a padlock image and its
 * child text when the pack unlocks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class PadlockUtils {
	public static string GetPadlockString(int packIndex) {
		// Calls Load before reading progress.
		GameState.Singleton.Load();
		// The required total grows linearly with the pack index. With BunniesRequiredForUnlock at
		// 10, index 3 needs 30, and index 0 needs 0.
		int totalDust = GameState.BunniesRequiredForUnlock * packIndex;
		int currentDust = GameState.Singleton.GetTotalDustProgress();
		return string.Format("{0} / {1}", currentDust, totalDust);
	}

	public static IEnumerator AnimateUnlockCoroutine(Image padlockImage) {
		if (padlockImage == null) {
			Debug.LogWarning("trying to animate a null padlock image");
			yield break;
		}
		
		Text padlockText = padlockImage.gameObject.GetComponentInChildren<Text>();
		if (padlockText == null) {
			Debug.LogError("can't find padlock text");
			yield break;
		}

		// After a half-second pause, over one second, alpha goes from 1 to 0 and scale from 1 to
		// 2. Halfway, alpha is 0.5 and scale is 1.5.
		yield return new WaitForSeconds(0.5f);

		float time = 0;
		float fadeTime = 1.0f;
		float maxScale = 2;
		Color padlockColor = padlockImage.color;
		Color textColor = padlockText.color;

		while (time < fadeTime) {
			var alpha = Mathf.Lerp(1, 0, time/fadeTime);

			padlockColor.a = alpha;
			textColor.a = alpha;
			padlockImage.color = padlockColor;
			padlockText.color = textColor;

			var scale = Mathf.Lerp(1, maxScale, time/fadeTime);
			padlockImage.transform.localScale = new Vector3(scale, scale);

			yield return null;
			time += Time.deltaTime;
		}

		// The last frame drawn still has some alpha, so both objects are deactivated once the fade
		// ends.
		padlockImage.gameObject.SetActive(false);
		padlockText.gameObject.SetActive(false);
	}
}
