// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUIUtility, GUISkin, Event).
// OnGUI runs once a frame. GUI.Button and GUI.SelectionGrid answer a click that the input put inside
// their rect this frame (the mouse going up there, in GUI coordinates: origin top left); labels,
// boxes, buttons and text areas record their text in Host.GuiTexts for the host's screen print;
// drawn textures and box backgrounds are kept in Host.GuiTextures (nothing is drawn).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>The texts the IMGUI code drew during the last frame.</summary>
        public static readonly List<string> GuiTexts = new List<string>();

        /// <summary>The textures the IMGUI code drew during the last frame, with their rects and GUI.color.</summary>
        public static readonly List<GuiTexture> GuiTextures = new List<GuiTexture>();
    }

    public struct GuiTexture
    {
        public Rect Rect;
        public Texture Texture;
        public Color Color;
    }

    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        KeyDown,
        KeyUp,
        Repaint,
        Layout,
        Used
    }

    public enum FocusType
    {
        Passive,
        Keyboard,
        Native
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();

        public EventType type { get; internal set; } = EventType.Repaint;
        public Vector2 mousePosition { get; internal set; }

        public EventType GetTypeForControl(int controlID) { return type; }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent() { text = string.Empty; }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState onHover = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public TextAnchor alignment;
        public string name = string.Empty;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            hover = new GUIStyleState { textColor = other.hover.textColor, background = other.hover.background };
            onHover = new GUIStyleState { textColor = other.onHover.textColor, background = other.onHover.background };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            alignment = other.alignment;
            name = other.name;
        }

        /// <summary>
        /// Always gives 20, whatever the content and width, unlike Unity, which measures the text
        /// with the style's font, padding and width.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) { return 20f; }

        /// <summary>
        /// Makes a new default style that carries only the name, unlike Unity, which looks the name
        /// up in the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string styleName) { return new GUIStyle { name = styleName }; }
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };
    }

    public static class GUIUtility
    {
        internal static int nextControlId;

        public static int GetControlID(FocusType focus) { return ++nextControlId; }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which rotates GUI.matrix so that later controls
        /// are drawn turned about the pivot.
        /// </summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
        }
    }

    public static class GUI
    {
        private struct ScrollView
        {
            public Rect Position;
            public Vector2 Offset;
        }

        private static readonly Stack<ScrollView> scrollViews = new Stack<ScrollView>();

        public static Color color = Color.white;
        public static int depth;
        public static GUISkin skin = new GUISkin();

        internal static void ResetState()
        {
            color = Color.white;
            depth = 0;
        }

        internal static void BeginFrame()
        {
            Vector3 mouse = Input.mousePosition;
            EventType type = Input.GetMouseButtonDown(0) ? EventType.MouseDown : Input.GetMouseButtonUp(0) ? EventType.MouseUp : EventType.Repaint;
            Event.current = new Event { type = type, mousePosition = new Vector2(mouse.x, Screen.height - mouse.y) };
            GUIUtility.nextControlId = 0;
            scrollViews.Clear();
            Host.GuiTexts.Clear();
            Host.GuiTextures.Clear();
        }

        private static void RecordTexture(Rect position, Texture texture)
        {
            if (texture != null)
            {
                Host.GuiTextures.Add(new GuiTexture { Rect = position, Texture = texture, Color = color });
            }
        }

        private static void Record(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Host.GuiTexts.Add(text);
            }
        }

        private static bool ClickedInside(Rect rect)
        {
            if (Event.current.type != EventType.MouseUp)
            {
                return false;
            }
            Vector2 point = Event.current.mousePosition;
            foreach (ScrollView view in scrollViews)
            {
                if (!view.Position.Contains(point))
                {
                    return false;
                }
            }
            foreach (ScrollView view in scrollViews)
            {
                point += view.Offset;
            }
            return rect.Contains(point);
        }

        public static void Label(Rect position, string text) { Record(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Record(text); }

        public static void Box(Rect position, string text) { Record(text); }
        public static void Box(Rect position, string text, GUIStyle style)
        {
            RecordTexture(position, style.normal.background);
            Record(text);
        }

        /// <summary>
        /// Returns the text unchanged, unlike Unity, which returns it as edited by the keys typed
        /// into the focused area.
        /// </summary>
        public static string TextArea(Rect position, string text)
        {
            Record(text);
            return text;
        }

        public static void DrawTexture(Rect position, Texture image) { RecordTexture(position, image); }

        public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }

        /// <summary>
        /// Answers true on any mouse-up inside the rect, unlike Unity, which also needs the press
        /// to have started on this same button.
        /// </summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(content.text))
            {
                Record("[" + content.text + "]");
            }
            return ClickedInside(position);
        }

        public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style)
        {
            int rows = (contents.Length + xCount - 1) / xCount;
            float cellWidth = position.width / xCount;
            float cellHeight = position.height / rows;
            for (int i = 0; i < contents.Length; i++)
            {
                Record((i == selected ? "> " : "  ") + contents[i].text);
                Rect cell = new Rect(position.x + (i % xCount) * cellWidth, position.y + (i / xCount) * cellHeight, cellWidth, cellHeight);
                if (ClickedInside(cell))
                {
                    selected = i;
                }
            }
            return selected;
        }

        /// <summary>
        /// Returns scrollPosition unchanged and draws no scrollbars, unlike Unity, which returns
        /// the position as moved by the scrollbars or the wheel.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            Vector2 offset = new Vector2(viewRect.x - position.x, viewRect.y - position.y) + scrollPosition;
            scrollViews.Push(new ScrollView { Position = position, Offset = offset });
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            scrollViews.Pop();
        }
    }
}
