/*
 * Sets the field texture for push or pull, swapping it only when the mode changes or on the first
 * set.
 */
using UnityEngine;

public class MagneticField : MonoBehaviour {

    public Texture PushTexture;
    public Texture PullTexture;

    /// <summary>
    /// Stays null until the first set, so the first assignment always applies a texture.
    /// </summary>
    bool? isPush;

    public bool IsPush {
        set {
            if (!isPush.HasValue || isPush.Value != value) {
                isPush = value;
                renderer.material.mainTexture = value ? PushTexture : PullTexture;
            }
        }
    }
}
