/*
 * Drives the game from the console. Main reads --scene and --save pairs, and Game.Start registers
 * the scenes and loads one. Each input line then becomes a command that sets mouse, key or UI
 * state on the static Host and steps frames. After an input command, Settle runs frames until the
 * screen text stops changing, and the reply is ScreenPrint's diff against the last print. A bad
 * command comes back as text through CommandException, so the loop keeps going.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DustBunnySweep
{
    /// <summary>
    /// The start: plays the host's part. It builds the scenes, runs the frames, reads typed commands
    /// (one a line) and prints what changed on the screen after each.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = Globals.Scenes.MainMenu;
            // Arguments are read in pairs, so a trailing lone argument is ignored: "--scene Level1
            // --save" loads Level1 and drops the --save. Any other flag prints the usage and exits
            // with 2.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--scene":
                        scene = args[i + 1];
                        break;
                    case "--save":
                        // A relative folder is made absolute against the current directory.
                        Host.PersistentDataPath = Path.GetFullPath(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: DustBunnySweep [--scene NAME] [--save FOLDER]");
                        return 2;
                }
            }

            Game game = new Game();
            if (!game.Start(scene))
            {
                // Changes is printed here rather than Show: with nothing shown yet, every screen
                // line counts as new, and log entries are appended after them.
                Console.WriteLine(game.Screen.Changes());
                return 1;
            }
            Console.WriteLine(game.Screen.Show());
            string line;
            // The loop ends on a quit request from the game, at end of input, or when a command
            // returns null. Empty lines are skipped, and so are lines whose first non-space
            // character is '#'.
            while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                string reply = game.Command(line);
                if (reply == null)
                {
                    break;
                }
                Console.WriteLine(reply);
            }
            return 0;
        }
    }

    /// <summary>The game as the start runs it: scenes registered, commands turned into input and frames.</summary>
    public class Game
    {
        private const int QuietFrames = 30;
        private const int MostFrames = 900;

        public readonly ScreenPrint Screen = new ScreenPrint();

        public bool Start(string scene)
        {
            Scenes.RegisterAll();
            if (!Host.HasScene(scene))
            {
                Debug.LogError("There is no scene named " + scene);
                return false;
            }
            Host.LoadScene(scene);
            Settle();
            return true;
        }

        /// <summary>Runs one command; returns what changed on the screen, or null to quit.</summary>
        public string Command(string line)
        {
            // With a null separator the line splits on any whitespace. words[0] lies outside the
            // try, so the line must hold a word; Main never passes a blank line.
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string verb = words[0].ToLowerInvariant();
            try
            {
                switch (verb)
                {
                    case "quit":
                        return null;
                    case "show":
                        return Screen.Show();
                    case "wait":
                        // wait returns right after Host.Wait without calling Settle. The count is
                        // a float, e.g. "wait 2.5".
                        Host.Wait(Number(words, 1));
                        return Screen.Changes();
                    case "swipe":
                        Swipe((int)Number(words, 1), (int)Number(words, 2), DirectionOf(words[3]));
                        break;
                    case "tap":
                        Tap(TileToScreen((int)Number(words, 1), (int)Number(words, 2)));
                        break;
                    case "point":
                        // Commands give y from the top of the screen, but Unity's screen y runs
                        // from the bottom: on a screen 1080 high, "point 100 80" taps at (100,
                        // 1000).
                        Tap(new Vector2(Number(words, 1), UnityEngine.Screen.height - Number(words, 2)));
                        break;
                    case "click":
                        // The remaining words are joined again, so a name containing spaces can be
                        // clicked.
                        Click(string.Join(" ", words.Skip(1)));
                        break;
                    case "slider":
                        SetSlider(words[1], Number(words, 2));
                        break;
                    case "key":
                        PressKey(words[1]);
                        break;
                    case "drag":
                        Drag(Number(words, 1));
                        break;
                    default:
                        return "unknown command '" + verb + "' (swipe, tap, point, click, slider, key, drag, wait, show, quit)";
                }
            }
            catch (CommandException e)
            {
                return e.Message;
            }
            catch (IndexOutOfRangeException)
            {
                // Reached when a command lacks a word it needs, e.g. "swipe 2 3" without a
                // direction.
                return "missing words after '" + verb + "'";
            }
            // Only input commands get here. quit, show, wait, unknown verbs and errors have
            // already returned.
            Settle();
            return Screen.Changes();
        }

        /// <summary>Runs frames until the screen has been still for half a second (at most 15 seconds).</summary>
        public void Settle()
        {
            // Current reads the screen without updating ScreenPrint's stored lines or log
            // position, so settling does not use up the changes reported afterwards.
            string last = Screen.Current();
            int quiet = 0;
            for (int frame = 0; frame < MostFrames && quiet < QuietFrames && !Host.QuitRequested; frame++)
            {
                Host.Step();
                string now = Screen.Current();
                // quiet counts consecutive frames with the same text and no moving block, and any
                // change resets it to 0. The loop stops at 30 quiet frames, 900 frames or a quit
                // request, e.g. a block sliding for 12 frames costs at least 42 frames.
                quiet = now == last && !AnyBlockMoving() ? quiet + 1 : 0;
                last = now;
            }
        }

        private static bool AnyBlockMoving()
        {
            GridManager grid = UnityEngine.Object.FindObjectOfType<GridManager>();
            // With no grid the limit is 0, and since no absolute value is below 0, scale never
            // counts as moving. The 0.999 margin keeps a full-size block whose scale is a rounding
            // hair under BlockLength from counting as shrinking.
            float tile = grid == null ? 0f : grid.BlockLength * 0.999f;
            // a block spinning into a pit shrinks until it is gone
            return UnityEngine.Object.FindObjectsOfType<MovableBlock>().Any(b => b.Alive && (b.IsMoving || b.IsMovingBetweenTiles || Mathf.Abs(b.transform.localScale.y) < tile));
        }

        private static float Number(string[] words, int index)
        {
            float value;
            if (!float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new CommandException("'" + words[index] + "' is not a number");
            }
            return value;
        }

        private static Direction DirectionOf(string word)
        {
            switch (word.ToUpperInvariant())
            {
                case "N":
                    return Direction.North;
                case "S":
                    return Direction.South;
                case "E":
                    return Direction.East;
                case "W":
                    return Direction.West;
                default:
                    throw new CommandException("a direction is N, S, E or W");
            }
        }

        private static GridManager Grid()
        {
            GridManager grid = UnityEngine.Object.FindObjectOfType<GridManager>();
            // A GridManager whose snapshotStack is null is treated as no level loaded.
            if (grid == null || grid.snapshotStack == null)
            {
                throw new CommandException("there is no level on the screen");
            }
            return grid;
        }

        private static Vector2 TileToScreen(int x, int y)
        {
            GridManager grid = Grid();
            if (!grid.IsValidPosition(new IntVector2(x, y)))
            {
                throw new CommandException(string.Format("there is no tile {0} {1}", x, y));
            }
            // Projects the tile's world position through the main camera into screen pixels.
            return Camera.main.WorldToScreenPoint(grid.TilePositionToWorldPosition(x, y));
        }

        /// <summary>A finger down on the tile, moved 0.4 of a tile the given way, and lifted.</summary>
        public void Swipe(int x, int y, Direction direction)
        {
            Vector2 start = TileToScreen(x, y);
            // One tile's width in pixels is the screen distance from tile x to tile x + 1. With
            // tiles 100 px apart, the finger moves 40 px along direction.UnitVector. The
            // horizontal spacing is used for every direction.
            Vector2 tile = (Vector2)Camera.main.WorldToScreenPoint(Grid().TilePositionToWorldPosition(x + 1, y)) - start;
            Vector2 end = start + direction.UnitVector * (tile.x * 0.4f);
            // Press, move and release fall on three separate frames, so the game sees the touch go
            // down, the drag and the lift one after another.
            Host.SetMouse(start, true);
            Host.Step();
            Host.SetMouse(end, true);
            Host.Step();
            Host.SetMouse(end, false);
            Host.Step();
        }

        public void Tap(Vector2 screenPoint)
        {
            Host.SetMouse(screenPoint, true);
            Host.Step();
            Host.SetMouse(screenPoint, false);
            Host.Step();
        }

        public void Click(string name)
        {
            Button button = Screen.FindVisible<Button>(name);
            // FindVisible has already thrown if no button or more than one matches the name.
            // Inactive or non-interactable buttons are refused here.
            if (!button.IsActive() || !button.IsInteractable())
            {
                throw new CommandException("button " + name + " does not answer (it is not interactable)");
            }
            PointerEventData data = new PointerEventData(null) { position = button.transform.position };
            // The click goes straight to the button without a raycast, so it also reaches a button
            // that another element covers.
            button.OnPointerClick(data);
            Host.Step();
        }

        public void SetSlider(string name, float value)
        {
            Component control = Screen.FindVisible<Selectable>(name);
            Slider slider = control as Slider;
            Scrollbar scrollbar = control as Scrollbar;
            if (slider != null)
            {
                // Setting value fires the control's value-changed event. Pointer-up is then sent
                // to every IPointerUpHandler on the same object, so code waiting for the release
                // runs too.
                slider.value = value;
            }
            else if (scrollbar != null)
            {
                scrollbar.value = value;
            }
            else
            {
                throw new CommandException(name + " is not a slider");
            }
            foreach (IPointerUpHandler handler in control.GetComponents<IPointerUpHandler>())
            {
                handler.OnPointerUp(new PointerEventData(null));
            }
            Host.Step();
        }

        /// <summary>Presses one of the keys a phone has: back (Escape) or menu.</summary>
        public void PressKey(string name)
        {
            KeyCode key;
            switch (name.ToLowerInvariant())
            {
                case "back":
                    key = KeyCode.Escape;
                    break;
                case "menu":
                    key = KeyCode.Menu;
                    break;
                default:
                    throw new CommandException("keys: back, menu (the keys a phone has)");
            }
            Host.PressKey(key);
            Host.Step();
        }

        /// <summary>Drags the pages of the visible scrolling menu by dx pixels, over a sixth of a second.</summary>
        public void Drag(float dx)
        {
            // Takes the first scroll snap found, whether or not it is visible. dx is split evenly
            // over 10 frames, e.g. a drag of 300 moves 30 px per frame, between OnDrag and
            // DragEnd.
            HorizontalScrollSnap snap = UnityEngine.Object.FindObjectsOfType<HorizontalScrollSnap>().FirstOrDefault();
            if (snap == null)
            {
                throw new CommandException("there is nothing to drag here");
            }
            snap.OnDrag();
            const int frames = 10;
            for (int i = 0; i < frames; i++)
            {
                snap.ScreensContainer.localPosition += new Vector3(dx / frames, 0f);
                Host.Step();
            }
            snap.DragEnd();
        }
    }

    /// <summary>
    /// The message becomes the command's reply, so it is worded for the person typing.
    /// </summary>
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }
}
