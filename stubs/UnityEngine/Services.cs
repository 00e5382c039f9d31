// Stand-in for the Unity engine: Time, Input, KeyCode, Screen, Application, PlayerPrefs, Resources, TextAsset, Debug, attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;

        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public enum KeyCode
    {
        Return, Escape, Plus, Minus, Alpha1, Alpha2, C, F, G, L, M, R, T, V, KeypadPlus, KeypadMinus,
        UpArrow, DownArrow, RightArrow, LeftArrow, F1, RightShift, LeftShift, RightControl, LeftControl,
        Mouse0
    }

    // Reads the state the host sets with Engine.SetKey / SetMouseButton; "down" lasts the frame of the press.
    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size starts fixed at 1920 by 1080 here instead of coming from the real display as
        /// in Unity.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // Ends Engine.Run at the end of the frame, after OnApplicationQuit.
        public static void Quit() => Engine.quitRequested = true;
    }

    // Kept in playerprefs.txt in the working directory, one key=value a line.
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.txt";
        internal static Dictionary<string, string> prefs;

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, string>();
                    if (File.Exists(FileName))
                        foreach (var line in File.ReadAllLines(FileName))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0)
                                prefs[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                }
                return prefs;
            }
        }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out string v) ? v : defaultValue;

        /// <summary>
        /// The whole file is rewritten on every call, whereas Unity writes prefs to disk only on
        /// PlayerPrefs.Save or on quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            var lines = new List<string>();
            foreach (var p in Prefs)
                lines.Add(p.Key + "=" + p.Value);
            File.WriteAllLines(FileName, lines);
        }
    }

    public static class Resources
    {
        // What the host registered, else a blank T if a file ships as Resources/<path>.* beside the program.
        public static T Load<T>(string path) where T : Object
        {
            if (Engine.resources.TryGetValue(path, out Object asset))
                return asset as T;
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path), dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir) || Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Length == 0)
                return null;
            // The blank holds none of the file's content: a TextAsset made this way has empty
            // text, where Unity would load the file's text.
            var blank = (T)Activator.CreateInstance(typeof(T), true);
            blank.name = Path.GetFileName(path);
            return blank;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    // Writes to the console and keeps each line in Engine.Log.
    public static class Debug
    {
        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception exception) => Write("Exception: " + exception);
        /// <summary>
        /// Both draw nothing here, whereas Unity shows these lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }

        static void Write(string line)
        {
            lock (Engine.Log)
                Engine.Log.Add(line);
            Console.WriteLine(line);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped here, whereas Unity's attribute keeps them as fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    // AddComponent adds the required component first when it is missing.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
