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
            // The game and its save folder are made once per process; later starts reuse them, so
            // every flag below must be reset by hand.
            if (game == null)
            {
                Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "dbs-tests-" + Guid.NewGuid().ToString("N"));
                game = new Game();
                Scenes.RegisterAll();
            }
            // These globals outlive a test, so a flag one test sets would otherwise leak into the
            // next.
            Soomla.Store.StoreInventory.TestAnswerPaid = false;
            Host.QuitRequested = false;
            Social.RefuseSignIn = false;
            Utilities.AndroidButtonsEnabled = true;
            Time.timeScale = 1f;
            // Load, reset, set English, then save, so the scene reads a reset state from disk and
            // not one left by an earlier test.
            GameState.Singleton.Load();
            GameState.Singleton._DebugResetAll();
            GameState.Singleton.SetLanguage(DBSLanguage.English);
            GameState.Singleton.Save();
            // The mark is taken before the scene loads, so messages logged while it loads count as
            // the test's own.
            logMark = Host.Log.Count;
            Reload(scene);
            return game;
        }

        /// <summary>Loads the scene again (after the test has changed the saved state) and lets it settle.</summary>
        public static void Reload(string scene)
        {
            // Saving first puts the test's changes to the singleton on disk before the scene reads
            // them.
            GameState.Singleton.Save();
            Host.LoadScene(scene);
            game.Settle();
        }

        /// <summary>Starts a level of a pack (0-based indexes) the way the level select does.</summary>
        public static GridManager StartLevel(int pack, int level)
        {
            Globals.SetCurrentLevelIndex(pack, level);
            Start(Globals.Scenes.MainGame);
            return UnityEngine.Object.FindObjectOfType<GridManager>();
        }

        /// <summary>
        /// Starts a test level, "Group/name" (tests/Levels/Group/name.txt, the group listed in its own
        /// level_order), in the main scene as if it were that pack's level of that index (by default
        /// the first pack's, at the level's place in the group).
        /// </summary>
        public static GridManager StartTestLevel(string path, int pack = 0, int? index = null)
        {
            string group = Path.GetDirectoryName(path);
            string order = Path.Combine(Host.ResourcesPath, "Levels", "Tests", group, "level_order.txt");
            // With no index given, the level's place in level_order is used; the first name listed
            // is index 0.
            Globals.SetCurrentLevelIndex(pack, index ?? Array.IndexOf(File.ReadAllLines(order), Path.GetFileName(path)));
            typeof(Globals).GetProperty(nameof(Globals.CurrentLevelPackFolder)).SetValue(null, "Tests/" + group);
            Start(Globals.Scenes.MainGame);
            return UnityEngine.Object.FindObjectOfType<GridManager>();
        }

        /// <summary>Runs the player's commands, one after the other; returns the last reply.</summary>
        public static string Play(params string[] commands)
        {
            string reply = null;
            foreach (string command in commands)
            {
                reply = game.Command(command);
            }
            // With no commands, the reply is null.
            return reply;
        }

        /// <summary>The grid as the screen print shows it, top row first, rows joined by '|'.</summary>
        public static string Board()
        {
            // Only lines indented by two spaces are grid rows; trimming drops that indent.
            return string.Join("|", game.Screen.Current().Split('\n').Where(line => line.StartsWith("  ")).Select(line => line.Trim()));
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
            // Throws when no object of the type has that name.
            return UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>Whether a line of the screen print holds the text.</summary>
        public static bool Shows(string line)
        {
            return game.Screen.Current().Split('\n').Any(l => l.Contains(line));
        }

        /// <summary>Whether the screen print shows a button whose line holds the text and that answers.</summary>
        public static bool Answers(string button)
        {
            // A button line ending in "(off)" is shown but does not answer.
            return game.Screen.Current().Split('\n').Any(l => l.StartsWith("button ") && l.Contains(button) && !l.EndsWith("(off)"));
        }

        /// <summary>The settings and progress a new start of the program reads from the save folder.</summary>
        public static GameState Saved()
        {
            // This is a new instance rather than the singleton, so it holds only what was saved.
            GameState saved = new GameState();
            saved.Load();
            return saved;
        }
    }
}
