/*
 * Loads the scene named demo-menu when GoBackToHome is called.
 */
using UnityEngine;

public class EndOfDemoController : MonoBehaviour {
    public void GoBackToHome() {
        Application.LoadLevel("demo-menu");
    }
}
