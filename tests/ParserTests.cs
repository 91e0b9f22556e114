/*
 * Checks Parser.ParseLevel on text levels: the grid's size, row order, the JSON legend and its
 * prefab fields, comment stripping, and how a bad row or an unknown character is logged while
 * parsing goes on. The constructor sets the valid block names before each test, and At collects
 * the blocks whose Position is a given cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ParserTests
    {
        public ParserTests()
        {
            // Only these six characters count as known block names, which is why Z is reported in
            // the second test.
            Parser.ValidBlockNames = new HashSet<char>("WIRL/M".ToCharArray());
        }

        private static List<BlockData> At(Parser.GridData grid, int x, int y)
        {
            return grid.dataSet.Where(b => b.Position == new IntVector2(x, y)).ToList();
        }

        [Fact]
        public void RowsAreReadTopFirstWithTheLegendAndCommentsApplied()
        {
            string level = "// solution: E\n"
                + "WWWW /* a wall row */\n"
                + "WiaW\n"
                + "WDdW\n"
                + "{\"prefabs\": {\"a\": {\"name\": \"M\", \"dir\": \"E\", \"setid\": \"2\", \"extra\": \"x\", \"tutorial\": \"TapMagnetTutorial\"}}, \"title\": \"One\"}";

            Parser.GridData grid = Parser.ParseLevel(level);

            Assert.Equal(4, grid.width);
            Assert.Equal(3, grid.height);
            Assert.Equal("One", grid.GetProperty("title"));
            Assert.Equal(new[] { 'W' }, At(grid, 0, 2).Select(b => b.Name));
            Assert.Equal(new[] { 'I', 'R' }, At(grid, 1, 1).Select(b => b.Name).OrderBy(c => c == 'R'));
            BlockData magnet = At(grid, 2, 1).Single();
            Assert.Equal('M', magnet.Name);
            Assert.Equal(Direction.East, magnet.FacingDirection);
            Assert.Equal('2', magnet.SetId);
            Assert.Equal("x", magnet.ExtraData);
            Assert.Equal("TapMagnetTutorial", magnet.Tutorial);
            // D at (1, 0) gives a W block whose extra data is "-" and a second block whose extra
            // data is "1"; d at (2, 0) gives a '/' block with "2". No block in the set is ever
            // named '-'.
            Assert.Equal(new[] { "-", "1" }, At(grid, 1, 0).OrderBy(b => b.Name != 'W').Select(b => b.ExtraData));
            Assert.Equal("2", At(grid, 2, 0).Single(b => b.Name == '/').ExtraData);
            Assert.DoesNotContain(grid.dataSet, b => b.Name == '-');
        }

        [Fact]
        public void ARowOfTheWrongLengthOrAnUnknownCharIsReportedAndTheGridStillLoads()
        {
            int mark = Host.Log.Count;

            // The middle row is one character long where the first row set the width to 3, and Z
            // is unknown; both are logged as errors, the width stays 3, the short row still gives
            // its one block at (0, 1), and nothing appears past its end.
            Parser.GridData grid = Parser.ParseLevel("WWW\nW\nWWZ");

            List<string> errors = Host.Log.Skip(mark).Where(e => e.IsError).Select(e => e.Message).ToList();
            Assert.Contains(errors, e => e.Contains("line 1") && e.Contains("is not length 3"));
            Assert.Contains(errors, e => e.Contains("Unknown block name [Z]"));
            Assert.Equal(3, grid.width);
            Assert.Single(At(grid, 0, 1));
            Assert.Empty(At(grid, 2, 1));
        }
    }
}
