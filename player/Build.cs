/*
 * Builds scene contents in code: GameObjects with components, UI elements placed in screen pixels,
 * buttons and sliders whose handlers are stored as persistent listeners through the editor's
 * UnityEventTools, and placeholder art and sound. Placeholders are cached per name in static
 * dictionaries, so one name gives the same sprite, texture, clip or material object for the rest
 * of the run. Art fills a component's null public art and sound fields with these placeholders,
 * naming each after the component type and field. Canvas takes its size and centre from Width and
 * Height, and the pixel placement of every Rect relies on that.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DustBunnySweep
{
    /// <summary>
    /// What the Unity editor would have saved in the scenes: helpers that make objects, UI elements
    /// (placed in screen pixels, as on a screen-space overlay canvas) and blank placeholder art.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// Canvas size in pixels; Canvas places its centre at half of these, (960, 540).
        /// </summary>
        public const int Width = 1920;
        public const int Height = 1080;

        /// <summary>
        /// One cache per asset kind, keyed by name. Only Cached writes to them and nothing empties
        /// them, so a placeholder lives as long as the process.
        /// </summary>
        private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        private static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        private static readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

        public static GameObject Object(string name, Transform parent = null, string tag = null)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                // worldPositionStays false keeps the new object's zero local position, so it sits
                // at its parent's origin.
                go.transform.SetParent(parent, false);
            }
            if (tag != null)
            {
                go.tag = tag;
            }
            return go;
        }

        public static T Add<T>(GameObject go, System.Action<T> setup = null) where T : Component
        {
            // setup runs on the new component before it is returned, so callers can configure it
            // in one expression; a null setup is skipped.
            T component = go.AddComponent<T>();
            if (setup != null)
            {
                setup(component);
            }
            return component;
        }

        /// <summary>The root of a scene's UI: its centre is the screen's centre, one unit a pixel.</summary>
        public static Canvas Canvas(string name)
        {
            // Passing typeof(RectTransform) makes the object's transform a RectTransform from the
            // start, which the cast on the next line needs.
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(Width, Height);
            // With the canvas at (960, 540) and one unit a pixel, a child at local (0, 0) lands at
            // the screen centre and one at (-960, -540) at the bottom-left corner.
            rect.position = new Vector3(Width / 2f, Height / 2f);
            return go.AddComponent<Canvas>();
        }

        /// <summary>A UI element at (x, y) from its parent's centre, in pixels.</summary>
        public static RectTransform Rect(string name, Transform parent, float x, float y, float width = 100f, float height = 100f)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            if (parent != null)
            {
                rect.SetParent(parent, false);
            }
            // localPosition is measured from the parent's pivot; with no parent, x and y are world
            // coordinates. With the default anchors meeting at one point, sizeDelta is the
            // element's width and height.
            rect.localPosition = new Vector3(x, y);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        public static Image Image(string name, Transform parent, float x = 0f, float y = 0f, float width = 100f, float height = 100f)
        {
            Image image = Rect(name, parent, x, y, width, height).gameObject.AddComponent<Image>();
            // The sprite is the placeholder for this element's name, so two images with the same
            // name share one sprite.
            image.sprite = Sprite(name);
            return image;
        }

        public static Text Text(string name, Transform parent, float x = 0f, float y = 0f, string text = "")
        {
            // Every label gets the same 300 by 60 box whatever its text.
            Text label = Rect(name, parent, x, y, 300f, 60f).gameObject.AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>A button (an Image, the Button, and a child Text when a label is given) wired to a handler.</summary>
        public static Button Button(string name, Transform parent, float x, float y, UnityAction onClick, string label = null)
        {
            Button button = PlainButton(name, parent, x, y, label);
            if (onClick != null)
            {
                // A persistent listener is stored in the event's serialized list. A null handler
                // gives a button that does nothing when clicked.
                UnityEventTools.AddPersistentListener(button.onClick, onClick);
            }
            return button;
        }

        public static Button Button(string name, Transform parent, float x, float y, UnityAction<int> onClick, int argument, string label = null)
        {
            Button button = PlainButton(name, parent, x, y, label);
            // The argument is stored with the listener and passed on each click, e.g. argument 3
            // makes every click call onClick(3).
            UnityEventTools.AddIntPersistentListener(button.onClick, onClick, argument);
            return button;
        }

        public static Button Button(string name, Transform parent, float x, float y, UnityAction<bool> onClick, bool argument, string label = null)
        {
            Button button = PlainButton(name, parent, x, y, label);
            UnityEventTools.AddBoolPersistentListener(button.onClick, onClick, argument);
            return button;
        }

        private static Button PlainButton(string name, Transform parent, float x, float y, string label)
        {
            // The 160 by 90 image is the button's target graphic, so the button's colour
            // transitions act on it.
            Image image = Image(name, parent, x, y, 160f, 90f);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            if (label != null)
            {
                // The label is a child centred on the button, named name + "Text". ScreenPrint
                // skips texts that sit under a Button and prints them as the button's caption
                // instead.
                Text(name + "Text", image.transform, 0f, 0f, label);
            }
            return button;
        }

        public static Slider Slider(string name, Transform parent, float x, float y, UnityAction<float> onValueChanged)
        {
            Slider slider = Rect(name, parent, x, y, 400f, 40f).gameObject.AddComponent<Slider>();
            UnityEventTools.AddPersistentListener(slider.onValueChanged, onValueChanged);
            return slider;
        }

        public static Sprite Sprite(string name)
        {
            // A 1 by 1 sprite with a centred pivot, cut from the placeholder texture of the same
            // name, so a sprite and texture of one name share that texture.
            return Cached(sprites, name, () => UnityEngine.Sprite.Create(Texture(name), new UnityEngine.Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f)));
        }

        public static Texture2D Texture(string name)
        {
            return Cached(textures, name, () => new Texture2D(1, 1) { name = name });
        }

        public static AudioClip Clip(string name)
        {
            // 44100 samples of one channel at 44100 Hz, so the clip lasts one second; it is not
            // streamed.
            return Cached(clips, name, () => AudioClip.Create(name, 44100, 1, 44100, false));
        }

        public static Material Material(string name)
        {
            return Cached(materials, name, () => new Material(Shader.Find("Sprites/Default")) { name = name });
        }

        /// <summary>One placeholder a name, made the first time it is asked for.</summary>
        private static T Cached<T>(Dictionary<string, T> cache, string name, System.Func<T> create)
        {
            T value;
            // create runs only when the name is missing, so each placeholder is made once and
            // later calls return the stored object.
            if (!cache.TryGetValue(name, out value))
            {
                value = create();
                cache[name] = value;
            }
            return value;
        }

        /// <summary>Gives every empty art or sound field of a component a blank placeholder, as the inspector would hold one.</summary>
        public static T Art<T>(T component) where T : Component
        {
            // Only public instance fields are looked at, and their type must match exactly; a
            // field whose type is some other subclass or base class is left alone.
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // Fields that already hold a value keep it, so values set before this call
                // survive.
                if (field.GetValue(component) != null)
                {
                    continue;
                }
                // The runtime type's name is used, e.g. a field hit on a component of type Door
                // gets the placeholder "Door.hit". One field name on two component types gives two
                // placeholders, while two instances of one type share theirs.
                string name = component.GetType().Name + "." + field.Name;
                if (field.FieldType == typeof(Sprite))
                {
                    field.SetValue(component, Sprite(name));
                }
                else if (field.FieldType == typeof(Texture2D) || field.FieldType == typeof(Texture))
                {
                    field.SetValue(component, Texture(name));
                }
                else if (field.FieldType == typeof(Material))
                {
                    field.SetValue(component, Material(name));
                }
                else if (field.FieldType == typeof(SoundAndVolume))
                {
                    field.SetValue(component, Sound(name));
                }
            }
            return component;
        }

        public static SoundAndVolume Sound(string name, float volume = 1f)
        {
            // Each call makes a new SoundAndVolume, but the clip inside is the cached placeholder
            // for the name.
            return new SoundAndVolume { Sound = Clip(name), Volume = volume };
        }
    }
}
