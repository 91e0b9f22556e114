/*
 * Fades the alpha of a UI Image in or out over FadeTime seconds. Start sets the first alpha from
 * StartOn, and FadeIn and FadeOut start a coroutine that lerps alpha each frame and then snaps it
 * to the end value.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FadeHelper : MonoBehaviour {
    public float FadeTime;
    public bool StartOn;
    Image myImage;
    Color myImageColor;

    bool lastWasFadeIn;

    void Start () {
        myImage = GetComponent<Image>();
        myImageColor = myImage.color;
        if (StartOn) {
            myImageColor.a = 1f;
            myImage.color = myImageColor;
        } else {
            myImageColor.a = 0f;
            myImage.color = myImageColor;
        }
        // Records the latest target, so a second FadeIn or FadeOut in a row is ignored.
        lastWasFadeIn = StartOn;
    }

    public void FadeIn() {
        if (lastWasFadeIn) {
            return;
        }
        // Any running fade stops, and the new one starts from full or zero alpha rather than from
        // the current alpha.
        StopAllCoroutines();
        StartCoroutine(ImageFadeCoroutine(true));
        lastWasFadeIn = true;
    }

    public void FadeOut() {
        if (!lastWasFadeIn) {
            return;
        }
        StopAllCoroutines();
        StartCoroutine(ImageFadeCoroutine(false));
        lastWasFadeIn = false;
    }

    IEnumerator ImageFadeCoroutine(bool fadeIn) {
        float time = 0f;
        while (time < FadeTime) {
            var alpha = 0f;
            if (fadeIn) {
                // With FadeTime 0.5, at time 0.25 a fade in gives alpha 0.5.
                alpha = Mathf.Lerp(0f, 1f, time / FadeTime);
            } else {
                alpha = Mathf.Lerp(1f, 0f, time / FadeTime);
            }

            myImageColor.a = alpha;
            myImage.color = myImageColor;
            yield return null;
            time += Time.deltaTime;
        }

        // Sets the exact end value; with FadeTime at 0 or below the loop never runs and only this
        // applies.
        myImageColor.a = fadeIn ? 1f : 0f;
        myImage.color = myImageColor;
    }

}
