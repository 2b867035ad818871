// Stand-in for Unity's services: Time, Debug (the console), PlayerPrefs (a file in
// persistentDataPath), Application, Resources (src/Resources and the host's prefabs),
// JsonUtility (fields, through Newtonsoft.Json), Screen, Input and the SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        internal static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        internal static void LogException(Exception e)
        {
            Console.WriteLine("Exception: " + e);
        }

        /// <summary>
        /// The body is empty here, so nothing is drawn; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    Reload();
                }
                return values;
            }
        }

        internal static void Reload()
        {
            loadedFrom = FilePath;
            values = File.Exists(loadedFrom)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom))
                : new Dictionary<string, object>();
        }

        /// <summary>
        /// Every change rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or the application quits.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is double d ? (float)d : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>
        /// Both version and identifier are fixed strings with public setters here; in Unity both
        /// are read-only and come from the build settings.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.arithmetic.cards";
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "unity-stand-in");
        public static string absoluteURL { get; set; } = "";
        /// <summary>
        /// Always reports a local network connection; Unity reports the device's actual
        /// reachability, NotReachable included.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        // Links that arrive while the game runs; the host only passes one at the start
#pragma warning disable CS0067
        public static event Action<string> deepLinkActivated;
#pragma warning restore CS0067

        /// <summary>
        /// Only prints the URL; Unity opens it in the browser or in the app registered for it.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            Host.quitRequested = true;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string folder = Path.Combine(Host.resourcesFolder, Path.GetDirectoryName(path));
                string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
            }
            return Host.resources.TryGetValue(path, out GameObject prefab) ? prefab as T : null;
        }
    }

    public static class JsonUtility
    {
        // Public and [SerializeField] fields only, as Unity's serializer reads them
        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Starts at 1920 by 1080 and changes only through the internal setter; Unity reports the
        /// current screen or window size.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public enum KeyCode
    {
        None,
        Tab,
        Return,
        KeypadEnter
    }

    public static class Input
    {
        internal static Vector3 nextMousePosition;
        internal static bool nextMouseHeld;
        internal static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static Vector3 lastMousePosition;
        private static bool mouseHeld;
        private static bool mouseWasHeld;

        public static Vector3 mousePosition { get; private set; }

        internal static void BeginFrame()
        {
            lastMousePosition = mousePosition;
            mousePosition = nextMousePosition;
            mouseWasHeld = mouseHeld;
            mouseHeld = nextMouseHeld;
            keysDown.Clear();
            keysDown.UnionWith(nextKeys);
            nextKeys.Clear();
        }

        internal static void Reset()
        {
            nextMousePosition = lastMousePosition = mousePosition = Vector3.zero;
            nextMouseHeld = mouseHeld = mouseWasHeld = false;
            nextKeys.Clear();
            keysDown.Clear();
        }

        /// <summary>
        /// Only button 0, the left button, is tracked here; Unity also reports the right (1) and
        /// middle (2) buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseHeld && !mouseWasHeld;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !mouseHeld && mouseWasHeld;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        // The mouse's movement this frame, scaled as Unity's default axis settings do
        public static float GetAxis(string axisName)
        {
            Vector3 delta = mousePosition - lastMousePosition;
            // Any axis other than the two mouse axes gives 0 here, where Unity reads it from its
            // Input Manager settings.
            return axisName == "Mouse X" ? delta.x * 0.1f : axisName == "Mouse Y" ? delta.y * 0.1f : 0f;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        // The new scene replaces the other objects at the end of the frame
        public static void LoadScene(string sceneName)
        {
            Engine.pendingScene = sceneName;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.activeScene };
        }
    }
}
