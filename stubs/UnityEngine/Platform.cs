// Stand-in for Unity's platform services: Time (a fixed step a frame), Application (an Android
// phone; Quit ends the host), Screen (640 x 1136), SystemInfo, Debug (to standard error),
// PlayerPrefs (in memory, written to a file in Application.persistentDataPath), Input (set by the
// host), Camera (screen and world are one plane, the world origin at the screen's centre),
// scene loading (done next frame), and AndroidJavaClass/AndroidJavaObject (no device: calls do
// nothing and return defaults).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = Engine.FrameStep;
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            // This stub advances by the fixed step, not by wall-clock time as Unity does, so it
            // tracks unscaledTime exactly.
            realtimeSinceStartup += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

    public static class Application
    {
        static string s_persistentDataPath = Path.GetFullPath("save");
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }
        public static bool runInBackground { get; set; }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        /// <summary>The save folder; the host sets it from its command line.</summary>
        public static string persistentDataPath
        {
            get { return s_persistentDataPath; }
            set { s_persistentDataPath = Path.GetFullPath(value); }
        }
        public static void Quit() { Engine.Quit(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 1136;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These values are fixed in this stub, while Unity reports the device's actual memory in
        /// megabytes and its actual shader level.
        /// </summary>
        public static int systemMemorySize { get { return 2048; } }
        public static int graphicsShaderLevel { get { return 30; } }
    }

    public static class Debug
    {
        static void Write(string level, object message)
        {
            Console.Error.WriteLine(level + (message ?? "Null"));
        }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception e) { Engine.CountException(); Write("Exception: ", e); }
    }

    /// <summary>Kept in memory; written to "PlayerPrefs.txt" in the save folder by Save and on quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        var key = Unescape(parts[1]);
                        var raw = Unescape(parts[2]);
                        switch (parts[0])
                        {
                            case "i": s_values[key] = int.Parse(raw, CultureInfo.InvariantCulture); break;
                            case "f": s_values[key] = float.Parse(raw, CultureInfo.InvariantCulture); break;
                            default: s_values[key] = raw; break;
                        }
                    }
                }
                return s_values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static void Save()
        {
            if (s_values == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            var lines = s_values.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Escape(p.Key) + "\t" +
                Escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            File.WriteAllLines(FilePath, lines, Encoding.UTF8);
        }
    }

    /// <summary>The mouse (and one finger) as the host sets it; button edges are counted per frame.</summary>
    public static class Input
    {
        static bool s_pressed, s_wasPressed, s_pending;
        static Vector3 s_position;

        /// <summary>Sets where the pointer is and whether it is pressed from the next frame on.</summary>
        public static void SetMouse(Vector3 position, bool pressed)
        {
            s_position = position;
            s_pending = pressed;
        }

        internal static void BeginFrame()
        {
            s_wasPressed = s_pressed;
            s_pressed = s_pending;
            mousePosition = s_position;
        }

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is ever pressed in this stub, while Unity also reports buttons 1 and 2,
        /// the right and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_pressed; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_pressed && !s_wasPressed; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !s_pressed && s_wasPressed; }
    }

    /// <summary>Screen and world are one plane: world (0, 0) is the screen's centre, one unit a pixel.</summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Object.FindObjectOfType<Camera>(); }
        }
        public int cullingMask { get; set; } = -1;

        public Vector3 ScreenToWorldPoint(Vector3 p) { return new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return new Vector3(p.x + Screen.width / 2f, p.y + Screen.height / 2f, p.z); }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
        public byte[] bytes { get { return m_bytes; } }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>No scene files: a load keeps the objects that are there and completes next frame.</summary>
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.NextFrame(() => op.Complete());
            return op;
        }
    }
}

namespace UnityEngine
{
    /// <summary>No Android device here: every call does nothing and returns the default.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void CallStatic(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
