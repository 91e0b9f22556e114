/*
 * Each test starts a level from tests/Levels/Blocks, drives it through TestGame with commands such
 * as "swipe x y D", "tap x y" and "wait n", then reads the board print, sprites, animator state,
 * GUI texts, Host.Sounds and the log. soundMark is shared by Start and Sounds: each call moves it
 * to the end of Host.Sounds, so Sounds returns only clips played since the last mark, and a bare
 * Sounds() call throws pending clips away. Watch plays a swipe frame by frame so a probe can catch
 * states that are gone once the game settles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The blocks of the four packs, each in a test level of tests/Levels/Blocks played with the
    /// player's commands, then the rules they rest on: which of two things moving one block wins, and when
    /// a monster spits without eating.
    /// </summary>
    public class BlockTests
    {
        /// <summary>
        /// Index into Host.Sounds; clips before it have already been seen.
        /// </summary>
        private int soundMark;

        private GridManager Start(string level)
        {
            // Set before the level starts, so clips the level plays while starting (the magnet's
            // loops, for instance) count as new.
            soundMark = Host.Sounds.Count;
            return TestGame.StartTestLevel("Blocks/" + level);
        }

        /// <summary>The clips played since the level started or since the last call, without "AudioManager.".</summary>
        private List<string> Sounds()
        {
            // With 5 clips recorded and the mark at 3, this returns the last 2 with the prefix
            // removed and moves the mark to 5.
            List<string> sounds = Host.Sounds.Skip(soundMark).Select(s => s.Replace("AudioManager.", "")).ToList();
            soundMark = Host.Sounds.Count;
            return sounds;
        }

        private static GridManager Grid { get { return Object.FindObjectOfType<GridManager>(); } }

        private static T At<T>(int x, int y) where T : Block
        {
            // First throws when the tile holds no block of that type, failing the test there.
            return Grid.GetBlockListCopyAt(x, y).OfType<T>().First();
        }

        /// <summary>The board's row y (0 is the bottom row), as the screen print shows it.</summary>
        private static string Row(int y)
        {
            string[] rows = TestGame.Board().Split('|');
            // The print lists rows top first, separated by '|': for "A|B|C", Row(0) is rows[2] =
            // "C".
            return rows[rows.Length - 1 - y];
        }

        private static string SpriteName(Block block)
        {
            return block.GetComponent<SpriteRenderer>().sprite.name;
        }

        private static float Mod1(float value)
        {
            // The fractional part, kept in [0, 1) even for negatives: 2.25 gives 0.25 and -0.25
            // gives 0.75.
            return value - (float)System.Math.Floor(value);
        }

        /// <summary>Where a toggle wall's looping animation stands, from 0 to 1.</summary>
        private static float Phase(ToggleWallBlock wall)
        {
            // normalizedTime counts finished loops in its whole part, so only the fraction is the
            // phase.
            return Mod1(wall.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime);
        }

        /// <summary>A swipe played frame by frame, each frame handed to watch, then the game settles.</summary>
        private static void Watch(int x, int y, Direction direction, System.Action watch)
        {
            TestGame.Game.Swipe(x, y, direction);
            // A fixed 60 frames, with the probe run after each one; Settle then finishes whatever
            // the swipe has not.
            for (int frame = 0; frame < 60; frame++)
            {
                Host.Step();
                watch();
            }
            TestGame.Game.Settle();
        }

        [Fact]
        public void PitsShapeTheirEdgesByTheirNeighboursAndTheBroomThatSlidesInFallsAndFailsTheLevel()
        {
            GridManager grid = Start("pit");

            // Each pit picks its sprite from which neighbours are pits: the corner at (2,2) has
            // pits east and south, so it takes the NW shape.
            Assert.Equal(new[] { "DeathBlock.SpriteNW", "DeathBlock.SpriteHorizontalE", "DeathBlock.SpriteVerticalS" },
                new[] { At<DeathBlock>(2, 2), At<DeathBlock>(3, 2), At<DeathBlock>(2, 1) }.Select(SpriteName));
            Transform corner = At<DeathBlock>(2, 2).transform.Cast<Transform>().Single();
            Assert.Equal("PitCornerNW(Clone)", corner.name);
            // The corner piece is a child of the pit at (2,2) but is placed at tile (3,1), the
            // diagonal inside the bend.
            Assert.Equal((Vector3)grid.TilePositionToWorldPosition(3, 1), corner.position);

            TestGame.Play("swipe 5 1 W");

            Assert.True(grid.IsFailed());
            Assert.Contains("FallInPitSound", Sounds());
            Assert.Equal("W.P...W", Row(1));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ABreakableShowsItsHealthLosesOneToEachHitOfAMovingBlockAndOnceBrokenNoLongerBlocks()
        {
            Start("breakable");
            BreakableBlock breakable = At<BreakableBlock>(2, 1);
            // The breakable's health is drawn as GUI text and is removed once it breaks.
            Assert.Equal(new[] { "2" }, Host.GuiTexts);

            TestGame.Play("swipe 6 1 W");
            Assert.Equal("W.BI...W", Row(1));
            Assert.Equal(1, breakable.Health);
            Assert.Equal(new[] { "1" }, Host.GuiTexts);

            TestGame.Play("swipe 3 1 W");   // from a standstill the broom only bumps
            Assert.Equal(1, breakable.Health);

            // Backing off first gives the broom a run-up, so this hit counts and takes the last
            // point of health.
            TestGame.Play("swipe 3 1 E", "swipe 6 1 W");
            Assert.False(breakable.Alive);
            Assert.Empty(Host.GuiTexts);
            TestGame.Play("swipe 3 1 W");
            Assert.Equal("WI.....W", Row(1));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void AHitObstacleBumpsWithItsRunWhoseSpritesFollowItsLengthAndALongVerticalRunByAWallIsMirrored()
        {
            Start("obstacle");
            ObstacleBlock[] column = { At<ObstacleBlock>(5, 1), At<ObstacleBlock>(5, 2), At<ObstacleBlock>(5, 3) };
            ObstacleBlock[] pair = { At<ObstacleBlock>(3, 4), At<ObstacleBlock>(4, 4) };
            Assert.Equal(new[] { "Obstacle3S", "Obstacle3VerticalMid", "Obstacle3N", "Obstacle2W", "Obstacle2E" },
                column.Concat(pair).Select(o => SpriteName(o).Replace("ObstacleData.", "")));
            // A negative x scale mirrors the sprite: the three-high run beside the wall is
            // mirrored, the two-wide run is not.
            Assert.All(column, o => Assert.True(o.transform.localScale.x < 0f));
            Assert.All(pair, o => Assert.True(o.transform.localScale.x > 0f));

            Dictionary<ObstacleBlock, float> rest = column.Concat(pair).ToDictionary(o => o, o => o.transform.position.y);
            HashSet<ObstacleBlock> rose = new HashSet<ObstacleBlock>();
            // Collects every obstacle that rises more than 0.1 above its rest height during the
            // bump; only the hit run should rise, and every obstacle must be back at rest to 3
            // places afterwards.
            Watch(2, 1, Direction.East, () => rose.UnionWith(rest.Keys.Where(o => o.transform.position.y > rest[o] + 0.1f)));

            Assert.Equal("W...IVWW", Row(1));
            Assert.True(rose.SetEquals(column));
            Assert.All(rest, kv => Assert.Equal(kv.Value, kv.Key.transform.position.y, 3));

            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TappingALoweredToggleWallRaisesItAndLowersTheRestOfItsSetInStepButNotUnderABlock()
        {
            Start("toggle");
            ToggleWallBlock lower = At<ToggleWallBlock>(3, 1), corner = At<ToggleWallBlock>(7, 1);
            // The phase gap between the two walls, taken before any tap, must be the same after
            // the set has been toggled twice.
            float step = Mod1(Phase(corner) - Phase(lower));   // the set's lowered walls loop out of step by a fixed amount
            Assert.Equal("WM.T..LTW", Row(2));   // the raised wall shields the dust from the magnet

            TestGame.Play("tap 3 1");
            Assert.Contains("ToggleWall", Sounds());
            Assert.Equal("WMLt...TW", Row(2));   // lowered, it lets the pull through; set 2 stays up
            Assert.Equal("WI.T...tW", Row(1));

            TestGame.Play("swipe 1 1 E");
            Assert.Equal("W.IT...tW", Row(1));
            TestGame.Play("tap 3 2");
            Assert.Equal("WMLT...TW", Row(2));
            Assert.Equal(step, Mod1(Phase(corner) - Phase(lower)), 3);
            TestGame.Play("swipe 2 1 E");
            Assert.Equal("W..t...IW", Row(1));

            Sounds();
            // A wall with a block on it cannot be raised: it stays non-colliding and plays no
            // sound.
            TestGame.Play("tap 7 1");   // the broom stands on it
            Assert.False(corner.Collides);
            Assert.DoesNotContain("ToggleWall", Sounds());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void AMagnetPullsTheBlockInItsLineAndHoldsItWithItsGlowAndTheBlockCannotMoveAway()
        {
            Start("magnet");
            ItalyBlock broom = Object.FindObjectOfType<ItalyBlock>();
            Assert.Equal("WMI....W", Row(1));
            Assert.Equal(Direction.West, broom.MagnetizedDirection);
            // Starting with the broom already held plays these three magnet clips.
            Assert.Equal(new[] { "MagnetLoop", "MagnetLoopSoft", "MagnetPickup" }, Sounds().Where(s => s.StartsWith("Magnet")).Distinct().OrderBy(s => s));
            Assert.Equal(broom.transform.position, Object.FindObjectOfType<MagneticGlow>().transform.position);
            // A field is shown only while there is a gap between the magnet and its block; once
            // the broom is held it is replaced by the glow on the broom.
            Assert.Null(Object.FindObjectOfType<MagneticField>());   // no field between touching blocks

            TestGame.Play("swipe 2 1 E");
            Assert.Equal("WMI....W", Row(1));

            TestGame.Play("swipe 2 1 N");   // out of the line it is let go
            Assert.Equal(Direction.None, broom.MagnetizedDirection);
            Assert.Null(Object.FindObjectOfType<MagneticGlow>());
            Assert.NotNull(Object.FindObjectOfType<MagneticField>());

            // Back in the magnet's line at a distance, the broom is pulled across the gap and held
            // again.
            TestGame.Play("swipe 2 2 E", "swipe 6 2 S");   // back in the line far off, it is pulled in again
            Assert.Equal("WMI....W", Row(1));
            Assert.Equal(broom.transform.position, Object.FindObjectOfType<MagneticGlow>().transform.position);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TappingASwappingMagnetSwitchesPushAndPullAndTurnsTheHeldBlockRound()
        {
            Start("swap");
            LintBlock dust = At<LintBlock>(2, 1);
            Assert.Equal("WSL....W", Row(1));
            Sounds();

            TestGame.Play("tap 1 1");
            // One tap turns pull into push and sends the dust to the far end; the next turns it
            // back, and the two switch clips alternate.
            Assert.Equal("Ws....LW", Row(1));
            Assert.Equal(Direction.East, dust.MagnetizedDirection);
            Assert.Contains("MagnetSwitch1", Sounds());

            TestGame.Play("tap 1 1");
            Assert.Equal("WSL....W", Row(1));
            Assert.Equal(Direction.West, dust.MagnetizedDirection);
            Assert.Contains("MagnetSwitch2", Sounds());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void AMonsterEatsTheBroomMovesToItsOtherShadowAndSpitsItOutTwiceInAMoveToRegurgitate()
        {
            Start("monster");
            EatingBlock first = At<EatingBlock>(2, 1), second = At<EatingBlock>(1, 2);
            // The two monsters get different materials so they can be told apart.
            Assert.Equal("Monster", first.renderer.sharedMaterial.name);
            Assert.Equal("AltMonster", second.renderer.sharedMaterial.name);
            Assert.False(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.Regurgitate));

            // In this one swipe the broom is eaten twice, once by each monster, which unlocks
            // Regurgitate.
            TestGame.Play("swipe 6 1 W");

            // each monster leaves a shadow made for it where it stood, and spits the broom its new shadow's way
            Assert.Equal("W....E.IW|WO.....EW|W.O.....W", string.Join("|", Row(3), Row(2), Row(1)));
            Assert.Equal(Direction.West, first.FacingDirection);
            Assert.Equal(2, Sounds().Count(s => s == "MonsterEatSound"));
            Assert.True(GameState.Singleton.IsAchievementUnlocked(DBSAchievement.Regurgitate));

            // Coming from the side rather than into the mouth, the monster acts like a wall.
            TestGame.Play("swipe 7 3 S");   // not into its mouth: the broom bumps
            Assert.Equal("W....E.IW", Row(3));
            Assert.DoesNotContain("MonsterEatSound", Sounds());
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void TappingTheFamiliarSwapsItWithTheGhostThatHoversOverPitsAndFallsOnlyIntoFamiliarPits()
        {
            GridManager grid = Start("familiar");
            FamiliarBlockGhost ghost = Object.FindObjectOfType<FamiliarBlockGhost>();

            TestGame.Play("tap 4 2");
            Assert.Equal("WP..G.W|WY..F.W", Row(2) + "|" + Row(1));
            Assert.Contains("FamiliarSwapSound", Sounds());
            // The swap shows four teleport clouds.
            Assert.Equal(4, Object.FindObjectsOfType<SpriteRenderer>().Count(r => r.name == "TeleportCloud(Clone)"));

            float alpha = 1f;
            // Keeps the lowest alpha the ghost reaches while it moves; it dips to 0.3 and is back
            // to 1 after a wait.
            Watch(4, 2, Direction.West, () => alpha = Mathf.Min(alpha, ghost.GetComponent<SpriteRenderer>().color.a));
            TestGame.Play("wait 1");
            Assert.Equal(0.3f, alpha, 3);
            Assert.Equal(1f, ghost.GetComponent<SpriteRenderer>().color.a);
            Assert.Equal("GhostEyesWest(Clone)", ghost.transform.Cast<Transform>().Single().name);
            Assert.Equal(new IntVector2(1, 2), ghost.CurrentPointTile);
            // Hovering over the pit, the ghost is drawn above its tile's world position.
            Assert.True(ghost.transform.position.y > grid.TilePositionToWorldPosition(1, 2).y);
            Assert.False(grid.IsFailed());

            // Swiped south from its hover, the ghost drops into a familiar pit and the level
            // fails.
            TestGame.Play("swipe 1 2 S");
            Assert.True(grid.IsFailed());
            Assert.Contains("FallInFamiliarPitSound", Sounds());

            // A fresh start resets the board; after the swap the familiar slides west and the
            // level fails.
            grid = Start("familiar");
            TestGame.Play("tap 4 2", "swipe 4 1 W");
            Assert.True(grid.IsFailed());
            Assert.Equal("WY....W", Row(1));
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void OfTwoThingsMovingOneBlockAFallBeatsAPushAMagnetPushBeatsAPullAndAPullBeatsTheBroom()
        {
            // At start the dust is pulled west and pushed north at once; the push wins, so it goes
            // north and is held facing north.
            Start("pushpull");   // pulled west and pushed north at once
            Assert.Equal("W...L.W|WM....W", Row(4) + "|" + Row(3));
            Assert.Equal(Direction.North, At<LintBlock>(4, 4).MagnetizedDirection);
            TestGame.AssertNoErrors();

            GridManager grid = Start("resolve");
            TestGame.Play("swipe 8 2 W");   // the pushed dust crosses the magnet's line
            Assert.Equal("W....L...W|WI.......W", Row(3) + "|" + Row(2));

            LintBlock dust = At<LintBlock>(3, 1);
            // The dust is pushed over a pit and falls: the fall beats the push, the dust dies at
            // (5,1) and the level fails.
            TestGame.Play("swipe 1 2 S", "swipe 1 1 E");   // the pushed dust crosses a pit
            Assert.True(grid.IsFailed());
            Assert.False(dust.Alive);
            Assert.Equal(new IntVector2(5, 1), dust.CurrentPointTile);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void AMonsterSpitsTheBroomWithoutEatingWhenItsWayOutIsBlockedOrItsShadowTaken()
        {
            Start("spit");

            // The other shadow's way out is blocked by dust, so the monster spits the broom back
            // without eating it.
            TestGame.Play("swipe 5 1 W");   // dust in front of the other shadow
            Assert.Equal("W.E...IW", Row(1));
            List<string> sounds = Sounds();
            Assert.Contains("MonsterSpitSound", sounds);
            Assert.DoesNotContain("MonsterEatSound", sounds);

            // These swipes leave the dust standing on the other shadow, which also stops the
            // monster from eating.
            TestGame.Play("swipe 6 1 N", "swipe 6 2 W", "swipe 3 2 S");   // the dust pushed onto the shadow
            Assert.Equal("WWL....W|W.EI...W", Row(2) + "|" + Row(1));
            Sounds();
            TestGame.Play("swipe 3 1 W");
            Assert.Equal("WWL....W|W.E...IW", Row(2) + "|" + Row(1));
            sounds = Sounds();
            Assert.Contains("MonsterSpitSound", sounds);
            Assert.DoesNotContain("MonsterEatSound", sounds);
            TestGame.AssertNoErrors();
        }

        [Fact]
        public void ALevelsMistakesAreReportedAndPlayedOnAMagnetWithoutADirectionPullsAllRoundAndALoneFamiliarStays()
        {
            Start("mistakes");
            Assert.Equal("W......W|W..L...W|W.FML..W", Row(4) + "|" + Row(3) + "|" + Row(2));

            // The lone familiar stays put when tapped, and the level's two mistakes are logged as
            // errors in this order.
            TestGame.Play("tap 2 2");
            Assert.Equal("W.FML..W", Row(2));
            Assert.Equal(new[] { "A magnet block in this level doesn't have a direction.", "There isn't both a familiar and ghost. Familiar? Yes. Ghost? No." },
                TestGame.LogSinceStart.Where(e => e.IsError).Select(e => e.Message));
        }
    }
}
