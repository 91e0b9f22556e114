/*
 * Turns the running scene into lines of text and compares them with the last printed lines. Lines
 * builds everything fresh on each call: the scene name, grid rows, tutorials, pages, finish
 * screens, popups, visible texts and buttons, and IMGUI texts. Show and Changes keep the result in
 * shown and append log entries not yet printed, tracked by logShown. Current builds the same lines
 * without touching either. Path and FindVisible give commands the same names the printout shows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DustBunnySweep
{
    /// <summary>
    /// The screen as text: the scene, the grid (one char a tile: the top live, shown block's level char, '.'
    /// when empty), the dust left, the pages, popups, texts and buttons a player would see, the
    /// IMGUI texts, and the log lines since the last print.
    /// </summary>
    public class ScreenPrint
    {
        /// <summary>
        /// The lines of the last Show or Changes; empty before the first print.
        /// </summary>
        private List<string> shown = new List<string>();
        private int logShown;

        public string Show()
        {
            shown = Lines();
            return string.Join("\n", shown.Concat(NewLog()));
        }

        public string Changes()
        {
            List<string> now = Lines();
            // a grid row ("  ") is changed where its place showed another row (two rows may swap); other lines when new
            List<string> changed = now.Where((line, i) => line.StartsWith("  ") ? i >= shown.Count || shown[i] != line : !shown.Contains(line)).ToList();
            // Lines always starts with the scene line, so now[0] exists. On a new scene, gone
            // lines are not listed, because everything was replaced.
            bool sceneChanged = shown.Count == 0 || shown[0] != now[0];
            List<string> gone = sceneChanged ? new List<string>() : shown.Where(line => !now.Contains(line) && !line.StartsWith("  ")).ToList();
            shown = now;
            List<string> result = changed.Concat(gone.Select(line => "gone: " + line)).Concat(NewLog()).ToList();
            return result.Count == 0 ? "(nothing changed)" : string.Join("\n", result);
        }

        public string Current() { return string.Join("\n", Lines()); }

        private IEnumerable<string> NewLog()
        {
            List<string> lines = Host.Log.Skip(logShown).Select(entry => "log: " + entry).ToList();
            // Moving logShown to the log's count means each entry is printed once.
            logShown = Host.Log.Count;
            return lines;
        }

        private List<string> Lines()
        {
            List<string> lines = new List<string> { "scene: " + Host.SceneName };
            GridManager grid = Object.FindObjectOfType<GridManager>();
            // The grid appears only with a level loaded and at least one block renderer enabled.
            if (grid != null && grid.snapshotStack != null && Object.FindObjectsOfType<Block>().Any(b => b.renderer.enabled))
            {
                lines.Add("grid:");
                // Rows are printed from the highest y down, each as two spaces plus one character
                // per x from left to right. A 3 by 2 grid prints row 1, then row 0, each 5
                // characters long.
                for (int y = grid.GridHeight - 1; y >= 0; y--)
                {
                    StringBuilder row = new StringBuilder("  ");
                    for (int x = 0; x < grid.GridWidth; x++)
                    {
                        // Of the live, rendered blocks on a tile, the one with the highest sorting
                        // layer ID, then the highest sorting order, gives the character.
                        Block top = grid.GetBlockListCopyAt(x, y).Where(b => b.Alive && b.renderer.enabled)
                            .OrderByDescending(b => b.renderer.sortingLayerID).ThenByDescending(b => b.renderer.sortingOrder).FirstOrDefault();
                        row.Append(top == null ? '.' : top.LevelChar[0]);
                    }
                    lines.Add(row.ToString());
                }
                lines.Add("dust left: " + grid.NumberOfDirtBlocksLeft);
            }
            foreach (TutorialObject tutorial in Object.FindObjectsOfType<TutorialObject>())
            {
                SpriteRenderer sprite = tutorial.GetComponent<SpriteRenderer>();
                if (sprite != null && sprite.enabled)
                {
                    lines.Add("tutorial: " + tutorial.GetType().Name);
                }
            }
            foreach (HorizontalScrollSnap snap in Object.FindObjectsOfType<HorizontalScrollSnap>())
            {
                lines.Add("page: " + snap.CurrentPage);
            }
            foreach (FinishLevelScreenController finish in Object.FindObjectsOfType<FinishLevelScreenController>())
            {
                lines.Add("finish screen: " + finish.DustCollected + " bunnies");
            }
            foreach (GenericTextBoxController box in Object.FindObjectsOfType<GenericTextBoxController>())
            {
                if (box.MainImage.gameObject.activeInHierarchy)
                {
                    lines.Add("popup: " + box.MainText.text.Replace("\n", " / "));
                }
            }
            foreach (Text text in Object.FindObjectsOfType<Text>())
            {
                // Texts inside buttons are left out here, because the button line shows them as
                // its caption.
                if (IsVisible(text) && text.text.Length > 0 && text.GetComponentInParent<Button>() == null)
                {
                    lines.Add("text " + Path(text.gameObject) + ": " + text.text.Replace("\n", " / "));
                }
            }
            foreach (Button button in Object.FindObjectsOfType<Button>())
            {
                if (IsVisible(button))
                {
                    Text label = button.GetComponentInChildren<Text>();
                    string caption = label == null || label.text.Length == 0 ? "" : " \"" + label.text.Replace("\n", " / ") + "\"";
                    // "(off)" marks a visible button that is inactive or not interactable.
                    lines.Add("button " + Path(button.gameObject) + caption + (button.IsActive() && button.IsInteractable() ? "" : " (off)"));
                }
            }
            lines.AddRange(Host.GuiTexts.Select(text => "gui: " + text.Replace("\n", " / ")));
            return lines;
        }

        /// <summary>Active, enabled, not transparent, and (for UI) inside the screen.</summary>
        public static bool IsVisible(Behaviour behaviour)
        {
            if (!behaviour.isActiveAndEnabled)
            {
                return false;
            }
            // Checks the behaviour itself when it is a Graphic, otherwise a Graphic on the same
            // object; an alpha below 0.01 counts as invisible.
            Graphic graphic = behaviour as Graphic ?? behaviour.GetComponent<Graphic>();
            if (graphic != null && graphic.color.a < 0.01f)
            {
                return false;
            }
            RectTransform rect = behaviour.transform as RectTransform;
            if (rect == null)
            {
                return true;
            }
            // Treats position as the centre, in screen pixels. A rect 100 wide at x = -40 spans
            // -90 to 10, so it counts as visible.
            Vector3 position = rect.position;
            Vector3 scale = rect.lossyScale;
            float halfWidth = Mathf.Abs(rect.rect.width * scale.x) / 2f;
            float halfHeight = Mathf.Abs(rect.rect.height * scale.y) / 2f;
            return position.x + halfWidth > 0f && position.x - halfWidth < Screen.width
                && position.y + halfHeight > 0f && position.y - halfHeight < Screen.height
                && scale.x != 0f && scale.y != 0f;
        }

        /// <summary>The object's path from its root; a name its siblings share gets its number, e.g. Button[2].</summary>
        public static string Path(GameObject go)
        {
            List<string> parts = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                string part = t.name;
                if (t.parent != null)
                {
                    // Same-named siblings are numbered from 1 in child order, so the second child
                    // named Button becomes Button[2].
                    List<Transform> same = t.parent.Cast<Transform>().Where(s => s.name == t.name).ToList();
                    if (same.Count > 1)
                    {
                        part += "[" + (same.IndexOf(t) + 1) + "]";
                    }
                }
                parts.Insert(0, part);
            }
            return string.Join("/", parts);
        }

        /// <summary>The visible component of that type whose path is the name or ends with "/name".</summary>
        public T FindVisible<T>(string name) where T : Behaviour
        {
            List<T> found = Object.FindObjectsOfType<T>().Where(IsVisible).Where(c =>
            {
                string path = Path(c.gameObject);
                // "Play" matches a path ending in "/Play", and "Menu/Play" matches a longer tail.
                // A name that fits no visible component, or more than one, throws; the second
                // message lists the matching paths.
                return path == name || path.EndsWith("/" + name);
            }).ToList();
            if (found.Count == 0)
            {
                throw new CommandException("nothing named " + name + " is on the screen");
            }
            if (found.Count > 1)
            {
                throw new CommandException(name + " is ambiguous: " + string.Join(", ", found.Select(c => Path(c.gameObject))));
            }
            return found[0];
        }
    }
}
