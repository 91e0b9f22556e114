// Stand-in for Unity's runtime services (Application, Time, Screen, Input, Debug, Resources, TextAsset,
// PlayerPrefs, Camera). Time advances in fixed steps of 1/60 s times Time.timeScale, so runs are
// deterministic; input, the screen size, the save folder and the system language are set by the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public struct LogEntry
    {
        public LogType Type;
        public string Message;

        public bool IsError { get { return Type == LogType.Error || Type == LogType.Exception || Type == LogType.Assert; } }

        public override string ToString() { return (IsError ? "ERROR: " : Type == LogType.Warning ? "warning: " : "") + Message; }
    }

    public static partial class Host
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, TextAsset> textAssets = new Dictionary<string, TextAsset>();
        private static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "DustBunnySweep");

        /// <summary>Every line the game logged, in order.</summary>
        public static readonly List<LogEntry> Log = new List<LogEntry>();

        /// <summary>Every address Application.OpenURL was asked to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>The name of every clip an AudioSource started, in order.</summary>
        public static readonly List<string> Sounds = new List<string>();

        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static SystemLanguage SystemLanguage = FromCulture(CultureInfo.CurrentUICulture);

        public static string PersistentDataPath
        {
            get
            {
                Directory.CreateDirectory(persistentDataPath);
                return persistentDataPath;
            }
            set { persistentDataPath = value; }
        }

        /// <summary>Hands Resources.Load&lt;GameObject&gt;(path) a prefab, as a Resources folder would.</summary>
        public static void RegisterPrefab(string resourcePath, GameObject prefab) { prefabs[resourcePath] = prefab; }

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>Where the mouse (or finger) is from the next frame on, and whether it is down.</summary>
        public static void SetMouse(Vector2 screenPosition, bool down)
        {
            Input.nextMousePosition = screenPosition;
            Input.nextMouseDown = down;
        }

        /// <summary>A key that is pressed down during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.nextPressed.Add(key); }

        /// <summary>A key held down (or let go) from the next frame on.</summary>
        public static void HoldKey(KeyCode key, bool held)
        {
            if (held)
            {
                Input.held.Add(key);
            }
            else
            {
                Input.held.Remove(key);
            }
        }

        private static SystemLanguage FromCulture(CultureInfo culture)
        {
            switch (culture.TwoLetterISOLanguageName)
            {
                case "fr":
                    return SystemLanguage.French;
                case "es":
                    return SystemLanguage.Spanish;
                default:
                    return SystemLanguage.English;
            }
        }

        internal static GameObject FindPrefab(string path)
        {
            GameObject prefab;
            return prefabs.TryGetValue(path, out prefab) ? prefab : null;
        }

        internal static TextAsset LoadText(string file)
        {
            TextAsset asset;
            if (!textAssets.TryGetValue(file, out asset))
            {
                asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                textAssets[file] = asset;
            }
            return asset;
        }
    }

    public enum SystemLanguage
    {
        English,
        French,
        German,
        Spanish,
        Unknown
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        public static string persistentDataPath { get { return Host.PersistentDataPath; } }

        public static string loadedLevelName { get { return Host.SceneName; } }

        public static SystemLanguage systemLanguage { get { return Host.SystemLanguage; } }

        public static void LoadLevel(string name) { Host.RequestLoad(name); }

        public static void OpenURL(string url)
        {
            Host.OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL would open " + url);
        }

        public static void Quit()
        {
            Host.QuitRequested = true;
            Debug.Log("Application.Quit would close the game");
        }
    }

    public static class Time
    {
        public const float FrameStep = 1f / 60f;

        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            deltaTime = FrameStep * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public enum KeyCode
    {
        None,
        Escape,
        Menu,
        LeftShift,
        LeftControl,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow,
        Space,
        Return
    }

    public static class Input
    {
        internal static Vector3 nextMousePosition;
        internal static bool nextMouseDown;
        internal static readonly HashSet<KeyCode> nextPressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static bool mouseDown;
        private static bool mouseDownLastFrame;

        public static Vector3 mousePosition { get; private set; }

        internal static void BeginFrame()
        {
            mouseDownLastFrame = mouseDown;
            mouseDown = nextMouseDown;
            mousePosition = nextMousePosition;
            pressed.Clear();
            pressed.UnionWith(nextPressed);
            nextPressed.Clear();
        }

        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always read as not pressed. Unity reports
        /// the right and middle mouse buttons as well.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown && !mouseDownLastFrame; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseDown && mouseDownLastFrame; }
        public static bool GetKey(KeyCode key) { return held.Contains(key) || pressed.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

        private static void Write(LogType type, object message)
        {
            Host.Log.Add(new LogEntry { Type = type, Message = message == null ? "Null" : message.ToString() });
        }
    }

    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset(string text) { content = text; }

        public string text { get { return content; } }
    }

    public static class Resources
    {
        /// <summary>
        /// Only prefabs given to Host.RegisterPrefab and text files under ResourcesPath can load.
        /// For any other T the 'as' cast gives null, whereas Unity loads any asset type the folder
        /// holds.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                return Host.FindPrefab(path) as T;
            }
            string folder = Path.Combine(Host.ResourcesPath, Path.GetDirectoryName(path) ?? string.Empty);
            string fileName = Path.GetFileName(path);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            string file = Directory.GetFiles(folder).Where(f => Path.GetFileNameWithoutExtension(f) == fileName).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            return file == null ? null : Host.LoadText(file) as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Host.ResourcesPath, path);
            // Any type other than TextAsset gives an empty array here, and registered prefabs are
            // never included.
            if (typeof(T) != typeof(TextAsset) || !Directory.Exists(folder))
            {
                return new T[0];
            }
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f => (T)(Object)Host.LoadText(f)).ToArray();
        }

        /// <summary>
        /// This does nothing. Unity frees unreferenced assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values are kept in memory for this run only and are never written to disk, unlike Unity,
        /// which keeps them between sessions. Only string values are handled.
        /// </summary>
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetString(string key, string value) { strings[key] = value; }

        public static string GetString(string key)
        {
            string value;
            return strings.TryGetValue(key, out value) ? value : string.Empty;
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// The mapping is always orthographic, even when orthographic is false. Unity projects
        /// through the view frustum for a perspective camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3(
                center.x + (position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                center.y + (position.y / Screen.height - 0.5f) * 2f * orthographicSize,
                center.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3(
                ((position.x - center.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width,
                ((position.y - center.y) / (2f * orthographicSize) + 0.5f) * Screen.height,
                position.z - center.z);
        }
    }
}
