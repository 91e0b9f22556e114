/*
 * Plays every level named in each pack's level_order.txt through the solution written on that
 * level file's first line. It gathers every failure into one list, so a single run reports all
 * broken levels at once. Each level is started and checked for a solution line and for an Undo
 * button that does not yet answer input. Its commands are then played, three seconds pass, and the
 * level is judged by the finish screen's dust count and by the error log.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The shipped levels: each pack's levels open at rest and their solution lines beat them.</summary>
    public class LevelTests
    {
        [Fact]
        public void EveryShippedLevelOpensWithUndoOffAndIsBeatenByItsSolutionWithAllThreeBunnies()
        {
            List<string> failures = new List<string>();
            for (int pack = 0; pack < Globals.LevelFolders.Length; pack++)
            {
                string folder = Path.Combine(Host.ResourcesPath, "Levels", Globals.LevelFolders[pack]);
                // Blank or whitespace-only lines are dropped, so the index passed to StartLevel
                // counts only named levels.
                string[] order = File.ReadAllLines(Path.Combine(folder, "level_order.txt")).Where(l => l.Trim().Length > 0).ToArray();
                for (int level = 0; level < order.Length; level++)
                {
                    string first = File.ReadLines(Path.Combine(folder, order[level] + ".txt")).First();
                    string name = Globals.LevelFolders[pack] + "/" + order[level] + ": ";
                    GridManager grid = TestGame.StartLevel(pack, level);
                    // A missing solution line or an Undo button that already answers input records
                    // one failure and skips to the next level without playing any command.
                    if (!first.StartsWith("// solution: ") || TestGame.Answers("Canvas/UndoButton"))
                    {
                        failures.Add(name + "no solution line, or Undo is on as it opens");
                        continue;
                    }
                    foreach (string command in first.Substring("// solution: ".Length).Split("; "))
                    {
                        // a swipe's finger is on the broom or familiar it moves
                        string[] words = command.Split(' ');
                        // The cell at the swipe's x and y must hold a live MovableBlock whose
                        // CanDrag is true; a failure here is recorded, but the command still plays
                        // so later commands can be checked.
                        if (words[0] == "swipe" && !grid.GetBlockListCopyAt(int.Parse(words[1]), int.Parse(words[2])).OfType<MovableBlock>().Any(b => b.Alive && b.CanDrag()))
                        {
                            failures.Add(name + "nothing to swipe at '" + command + "'");
                        }
                        TestGame.Play(command);
                    }
                    // The wait gives the last move and the finish screen time to settle before
                    // FindObjectOfType looks for it.
                    TestGame.Play("wait 3");
                    FinishLevelScreenController finish = Object.FindObjectOfType<FinishLevelScreenController>();
                    // A level passes only when the finish screen exists, shows all three bunnies,
                    // and nothing has been logged as an error since the level started; the failure
                    // text is the current screen with its line breaks turned into " | " so it
                    // stays on one line.
                    if (finish == null || finish.DustCollected != 3 || TestGame.LogSinceStart.Any(e => e.IsError))
                    {
                        failures.Add(name + TestGame.Game.Screen.Current().Replace("\n", " | "));
                    }
                }
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }
    }
}
