using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DustBunnySweep;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The game as the start runs it, shared by the tests (the engine stand-in is one per process):
    /// a fresh save folder, progress reset, and the log lines since the test began.
    /// </summary>
    public static class TestGame
    {
        private static Game game;
        private static int logMark;

        public static Game Start(string scene)
        {
            if (game == null)
            {
                Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "dbs-tests-" + Guid.NewGuid().ToString("N"));
                game = new Game();
                Scenes.RegisterAll();
            }
            Soomla.Store.StoreInventory.TestAnswerPaid = false;
            Social.RefuseSignIn = false;
            Utilities.AndroidButtonsEnabled = true;
            Time.timeScale = 1f;
            GameState.Singleton.Load();
            GameState.Singleton._DebugResetAll();
            GameState.Singleton.SetLanguage(DBSLanguage.English);
            GameState.Singleton.Save();
            logMark = Host.Log.Count;
            Host.LoadScene(scene);
            game.Settle();
            return game;
        }

        /// <summary>Starts a level of a pack (0-based indexes) the way the level select does.</summary>
        public static GridManager StartLevel(int pack, int level)
        {
            Globals.SetCurrentLevelIndex(pack, level);
            Start(Globals.Scenes.MainGame);
            return UnityEngine.Object.FindObjectOfType<GridManager>();
        }

        public static Game Game { get { return game; } }

        public static List<LogEntry> LogSinceStart { get { return Host.Log.Skip(logMark).ToList(); } }

        public static void AssertNoErrors()
        {
            List<LogEntry> errors = LogSinceStart.Where(e => e.IsError).ToList();
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        public static T Find<T>(string name) where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);
        }
    }
}
