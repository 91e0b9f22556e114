// Stand-in for the GameAnalytics Unity SDK (namespace GameAnalyticsSDK): only the design and progression
// events the game sends. Nothing leaves the machine: each event is kept in GameAnalytics.Events (tests
// read it) and logged with Debug.Log("GameAnalytics: ...").
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GA_Progression
    {
        public enum GAProgressionStatus
        {
            GAProgressionStatusStart,
            GAProgressionStatusComplete
        }
    }

    /// <summary>One event as the game sent it.</summary>
    public class GAEvent
    {
        /// <summary>"Design" or "Progression".</summary>
        public string Kind;
        /// <summary>The design event id, or the progression as "Status:progression01:progression02".</summary>
        public string Id;
        /// <summary>The design event's value or the progression's score, when one was given.</summary>
        public float? Value;

        public override string ToString()
        {
            string text = Kind + " " + Id;
            return Value.HasValue ? text + " = " + Value.Value.ToString(CultureInfo.InvariantCulture) : text;
        }
    }

    public static class GameAnalytics
    {
        public static readonly List<GAEvent> Events = new List<GAEvent>();

        public static void NewDesignEvent(string eventName)
        {
            Add("Design", eventName, null);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Add("Design", eventName, eventValue);
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Add("Progression", ProgressionId(progressionStatus, progression01, progression02), null);
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
        {
            Add("Progression", ProgressionId(progressionStatus, progression01, progression02), score);
        }

        private static string ProgressionId(GA_Progression.GAProgressionStatus status, string progression01, string progression02)
        {
            string statusName = status == GA_Progression.GAProgressionStatus.GAProgressionStatusStart ? "Start" : "Complete";
            return statusName + ":" + progression01 + ":" + progression02;
        }

        private static void Add(string kind, string id, float? value)
        {
            GAEvent gaEvent = new GAEvent { Kind = kind, Id = id, Value = value };
            Events.Add(gaEvent);
            Debug.Log("GameAnalytics: " + gaEvent);
        }
    }
}
