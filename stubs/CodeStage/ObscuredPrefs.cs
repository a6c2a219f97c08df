// Stand-in for CodeStage Anti-Cheat's ObscuredPrefs: the engine's prefs file, obscuring nothing.
using UnityEngine;
using UnityEngine.StandIn;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
        public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(key, defaultValue); }
        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            // Each write and delete also logs through Host.log, with strings over 60 characters
            // cut to 57; the real ObscuredPrefs writes no such log.
            Host.log("[Prefs] " + key + " = " + (value != null && value.Length > 60 ? value.Substring(0, 57) + "... (" + value.Length + " chars)" : value));
        }
        public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            Host.log("[Prefs] " + key + " = " + value);
        }
        public static bool GetBool(string key, bool defaultValue = false) { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1; }
        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
            Host.log("[Prefs] " + key + " = " + value);
        }
        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
            Host.log("[Prefs] " + key + " deleted");
        }
    }
}
