// Stand-in for Unity's value types and static services (math, time, screen, input, application, prefs, resources).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 v && v == this; }
        public override int GetHashCode() { return (x, y, z).GetHashCode(); }
        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
        internal static Vector3 wrapAngles(Vector3 v) { return new Vector3(wrap(v.x), wrap(v.y), wrap(v.z)); }
        static float wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
    }

    public static class Random
    {
        public static int Range(int min, int max) { return max <= min ? min : Host.random.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)Host.random.NextDouble() * (max - min); }
    }

    public static class Time
    {
        /// <summary>
        /// These are writable fields here, while in Unity time, deltaTime, realtimeSinceStartup and
        /// frameCount are read-only and set by the engine.
        /// </summary>
        public static float time, deltaTime, realtimeSinceStartup;
        public static float timeScale = 1f;
        public static int frameCount;
    }

    public static class Screen
    {
        /// <summary>
        /// These are writable fields with a fixed 1280x720 default, while Unity's Screen.width and
        /// height are read-only and report the real display.
        /// </summary>
        public static int width = 1280, height = 720;
        public static int sleepTimeout;
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class QualitySettings
    {
        static int level;
        /// <summary>
        /// Only stores the index, while Unity switches its rendering quality settings to that
        /// level.
        /// </summary>
        public static void SetQualityLevel(int index) { level = index; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Built from the machine name, while Unity returns an identifier of the device hardware.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "standin-device-" + Environment.MachineName.ToLowerInvariant(); } }
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static string persistentDataPath { get { return Host.dataPath; } }
        public static void OpenURL(string url) { Host.log("[Application] OpenURL " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.log(message?.ToString()); }
        public static void LogException(Exception e) { Host.logException(e); }
    }

    public enum KeyCode { None, Space, Return, Escape, LeftArrow, RightArrow, UpArrow, DownArrow }

    public static class Input
    {
        public static bool GetKeyUp(KeyCode key) { return Host.keysUp.Contains(key); }
    }

    public enum TextureFormat { ARGB32 }
    public enum RenderTextureFormat { ARGB32 }
    public enum iPhoneGeneration { Unknown, iPhone, iPhone3G, iPhone3GS, iPhone4, iPhone4S, iPhone5, iPodTouch4Gen, iPodTouch5Gen, iPad2Gen, iPad3Gen, iPadMini1Gen }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal bool done, yieldedAtEndOfFrame;
        internal int frame;
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    /// <summary>The device's preferences, one JSON file in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> store
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "prefs.json");
                if (values == null || loadedFrom != file)
                {
                    loadedFrom = file;
                    values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        /// <summary>
        /// Writes the whole file on every change, while Unity keeps changes in memory and writes
        /// them on PlayerPrefs.Save or quit.
        /// </summary>
        static void set(string key, string value)
        {
            store[key] = value;
            File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public static bool HasKey(string key) { return store.ContainsKey(key); }
        public static string GetString(string key, string defaultValue = "") { return store.TryGetValue(key, out string v) ? v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return store.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static void SetString(string key, string value) { set(key, value ?? string.Empty); }
        public static void SetInt(string key, int value) { set(key, value.ToString()); }

        public static void DeleteKey(string key)
        {
            if (store.Remove(key)) File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Host.loadResource(path); }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Empty here, while Unity's SceneManager provides scene loading such as LoadScene.
    /// </summary>
    public static class SceneManager { }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }
}
