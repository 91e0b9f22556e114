using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The shipped levels: each pack's levels load and their written solutions beat them.</summary>
    public class LevelTests
    {
        [Fact]
        public void EveryShippedLevelIsBeatenByItsSolutionWithAllThreeBunnies()
        {
            List<string> failures = new List<string>();
            for (int pack = 0; pack < Globals.LevelFolders.Length; pack++)
            {
                string folder = Path.Combine(Host.ResourcesPath, "Levels", Globals.LevelFolders[pack]);
                string[] order = File.ReadAllLines(Path.Combine(folder, "level_order.txt")).Where(l => l.Trim().Length > 0).ToArray();
                for (int level = 0; level < order.Length; level++)
                {
                    string first = File.ReadLines(Path.Combine(folder, order[level] + ".txt")).First();
                    string[] moves = first.Substring(first.IndexOf(':') + 1).Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    GridManager grid = TestGame.StartLevel(pack, level);
                    for (int i = 0; i < moves.Length; i++)
                    {
                        // "tap X Y", "swipe X Y DIR", or a direction the broom is swiped
                        int words = moves[i] == "tap" ? 3 : moves[i] == "swipe" ? 4 : 0;
                        TestGame.Play(words > 0 ? string.Join(" ", moves.Skip(i).Take(words)) : "swipe " + Broom(grid) + " " + moves[i]);
                        i += System.Math.Max(words, 1) - 1;
                    }
                    TestGame.Play("wait 2");
                    FinishLevelScreenController finish = Object.FindObjectOfType<FinishLevelScreenController>();
                    if (finish == null || finish.DustCollected != 3 || TestGame.LogSinceStart.Any(e => e.IsError))
                    {
                        failures.Add(Globals.LevelFolders[pack] + "/" + order[level] + ": " + TestGame.Game.Screen.Current().Replace("\n", " | "));
                    }
                }
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        private static string Broom(GridManager grid)
        {
            ItalyBlock broom = Object.FindObjectsOfType<ItalyBlock>().First(b => b.Alive);
            return broom.CurrentPointTile.x + " " + broom.CurrentPointTile.y;
        }
    }
}
