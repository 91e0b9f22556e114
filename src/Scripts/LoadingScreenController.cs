/*
 * Slides a loading bar across for half a second, then loads the scene named in
 * Globals.SceneToLoad.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;

public class LoadingScreenController : MonoBehaviour
{
    [Range(0.0f, 1.0f)]

    public float Progress;
    public GameObject Image;
    public Text LoadingText;

    private RectTransform imageRectTransform;
    private Vector2 defaultRectMin;
    private Vector2 defaultRectMax;

    // monobehaviour methods
    void Start()
    {
        imageRectTransform = Image.GetComponent<RectTransform>();
        defaultRectMin = imageRectTransform.anchorMin;
        defaultRectMax = imageRectTransform.anchorMax;

        LoadingText.text = LocalizationManager.GetString(DBSString.Loading);
        StartCoroutine(LoadNext());
    }

    void Update()
    {
        // Shifts the anchors by Progress - 1 parent widths: 0 moves the image one full width left
        // and 1 leaves it in place. For example, 0.25 shifts it by -0.75.
        Vector2 progressComponent = new Vector2(Progress - 1, 0);

        imageRectTransform.anchorMin = defaultRectMin + progressComponent;
        imageRectTransform.anchorMax = defaultRectMax + progressComponent;
    }

    // private methods
    private IEnumerator LoadNext()
    {
        string sceneToLoad = Globals.SceneToLoad;
        float time = 0;
        float loadTime = 0.5f;
        while (time < loadTime)
        {
            Progress = time / loadTime;
            yield return null;
            time = time + Time.deltaTime;
        }
        // The loop exits once time passes loadTime, so Progress may stay below 1 when the scene
        // loads.
        Application.LoadLevel(sceneToLoad);
    }
}
