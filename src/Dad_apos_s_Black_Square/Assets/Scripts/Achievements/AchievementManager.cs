/*
 * Unlocks achievements by first recording each one in GameState and then reporting it to Unity's
 * Social API at 100% progress. An achievement that GameState already holds is never reported
 * again. One instance survives scene loads and is reached through Singleton. Awake sets up that
 * instance and loads GameState, and Start may then sign the player in, so GameState must be loaded
 * before Start reads AuthenticateOnStart.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;

public class AchievementManager : MonoBehaviour
{
    private static AchievementManager _singleton;

    public Sprite PlatformImage;

    public static AchievementManager Singleton
    {
        get {
            // Reading this before any Awake has run logs an error but still returns null, so
            // callers must not use it during their own construction.
            if (Equals(_singleton, null))
                Debug.LogError("Tried to get AchievementManager singleton before it was instantiated in the scene.");
            return _singleton;
        }
    }

    void Awake() {
        // The first instance to wake becomes the singleton and is kept across scene loads; any
        // later copy destroys its GameObject.
        if (Equals(_singleton, null)) {
            _singleton = this;
            DontDestroyOnLoad(this);
        }
        else if (!this.Equals(_singleton)) {
            //kill self (make sure only one is in the game)
            Destroy(this.gameObject);
        }

        GameState.Singleton.Load();
    }

    void Start() {
        if (GameState.Singleton.AuthenticateOnStart)
            Authenticate();
    }

    public void UnlockAchievement(DBSAchievement achievement) {
        // The local record is the guard: once GameState holds the achievement, later calls return
        // here even if the earlier report failed, for example while the player was not signed in.
        if (GameState.Singleton.IsAchievementUnlocked(achievement)) {
            return;
        }

        // Recording before reporting means the achievement counts locally whatever the callback
        // later answers; the callback only logs.
        GameState.Singleton.UnlockAchievement(achievement);
        Social.ReportProgress(achievement.ID, 100.0, success => {
            Debug.Log(string.Format("Reported achievement {0}: {1}", achievement.ID, success ? "ok" : "failed"));
        });
    }

    public void UpdateCollectionAchievements() {
        // Pack index i maps to DBSAchievement.CompletePacks[i], so TotalPacks must not exceed that
        // array's length of four or the lookup throws.
        for (var i = 0; i < GameState.TotalPacks; i++) {
            if (GameState.Singleton.IsLevelPackComplete(i)) {
                UnlockAchievement(DBSAchievement.CompletePacks[i]);
            }
        }
    }

    public Sprite GetPlatformImage() {
        return PlatformImage;
    }

    public bool IsAuthenticated() {
        return Social.localUser.authenticated;
    }

    public void Authenticate() {
        // Only a failed sign-in shows a message to the player; success is silent.
        Social.localUser.Authenticate(success => {
            if (!success) {
                GenericTextBoxController.PopUpTextBox(LocalizationManager.GetString(DBSString.ErrorGameCenterSignInFail));
            }
        });
    }

    public void ShowUI() {
        Social.ShowAchievementsUI();
    }

    public void DEBUG_ResetAllAchievements_iOS() {
        GameCenterPlatform.ResetAllAchievements(success => {
            Debug.Log("Reset all achievements: " + (success ? "ok" : "failed"));
        });
        // Clearing GameState's record as well lets each achievement be unlocked and reported
        // again, and Save makes that reset outlast the session.
        GameState.Singleton._unlockedAchievementIDs.Clear();
        GameState.Singleton.Save();
    }
}
