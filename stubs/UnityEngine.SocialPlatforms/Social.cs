// Stand-in for Unity's Social API (UnityEngine.Social, the UnityEngine.SocialPlatforms interfaces and
// GameCenterPlatform.ResetAllAchievements). A sign-in stand-in: Authenticate signs the local player in
// and answers true, unless a test has set Social.RefuseSignIn. Achievement reports of a signed-in player
// are kept in Social.ReportedAchievements (id -> progress) and logged; nothing leaves the machine.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ResetAllAchievements(Action<bool> callback)
        {
            Social.ReportedAchievements.Clear();
            Debug.Log("Social: all achievements reset");
            callback(true);
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        /// <summary>Set by tests only: sign-in attempts fail.</summary>
        public static bool RefuseSignIn;

        /// <summary>Reported achievements: id -> progress (0 to 100).</summary>
        public static readonly Dictionary<string, double> ReportedAchievements = new Dictionary<string, double>();

        private static readonly LocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                Debug.Log("Social: not signed in, achievement " + achievementID + " not reported");
                callback(false);
                return;
            }
            ReportedAchievements[achievementID] = progress;
            Debug.Log("Social: achievement " + achievementID + " reported at " + progress + "%");
            callback(true);
        }

        /// <summary>
        /// This stub only logs the reported achievements; Unity opens the platform's achievements
        /// UI.
        /// </summary>
        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements UI (" + ReportedAchievements.Count + " reported)");
            foreach (KeyValuePair<string, double> achievement in ReportedAchievements)
            {
                Debug.Log("Social:   " + achievement.Key + " " + achievement.Value + "%");
            }
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = !RefuseSignIn;
                Debug.Log(authenticated ? "Social: local player signed in" : "Social: sign-in refused");
                callback(authenticated);
            }
        }
    }
}
