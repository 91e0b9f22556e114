/*
 * Pause-menu options variant that checks the Android keys every frame: back closes the options,
 * and menu resumes the game through PauseController if one is set.
 */
using UnityEngine;

public class OptionsMenuControllerPauseMenu : OptionsMenuController
{
    public PauseMenuController PauseController;

    void Update()
    {
        if (Utilities.GetAndroidBack())
        {
            EndMenu();
        }
        else if (Utilities.GetAndroidMenu())
        {
            if (PauseController == null)
            {
                Debug.LogError("PauseController is null in OptionsMenuControllerPauseMenu");
                return;
            }
            PauseController.Resume();
        }
    }
}
