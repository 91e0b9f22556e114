/*
 * Sets the glow's animator controller for push or pull, swapping it only when the mode changes or
 * on the first set.
 */
using UnityEngine;

public class MagneticGlow : MonoBehaviour {

    public RuntimeAnimatorController PushAnimator;
    public RuntimeAnimatorController PullAnimator;

    /// <summary>
    /// Stays null until the first set, so the first assignment always applies a controller.
    /// </summary>
    bool? isPush;

    public bool IsPush {
        set {
            if (!isPush.HasValue || isPush.Value != value) {
                isPush = value;
                GetComponent<Animator>().runtimeAnimatorController = value ? PushAnimator : PullAnimator;
            }
        }
    }
}
