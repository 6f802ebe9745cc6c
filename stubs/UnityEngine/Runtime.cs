// Stand-in for the Unity engine, not Unity's code: time, input, saved preferences, screen and application settings,
// logging, inspector attributes and the plain audio and sprite assets the game uses (a played sound is printed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Unity measures the real time of each frame, while this stub fixes 60 frames a second, so
        /// time follows frameCount.
        /// </summary>
        public static float deltaTime { get { return 1f / 60; } }
        public static float time { get { return frameCount / 60f; } }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// Unity counts active touches, while this stub always reports none.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { return new Touch { position = mousePosition }; }
    }

    // Kept in a file in the working directory and written on each change, as Unity keeps them between runs.
    public static class PlayerPrefs
    {
        const string c_file = "PlayerPrefs.json";
        static Dictionary<string, string> s_prefs;

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (s_prefs == null)
                    s_prefs = File.Exists(c_file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(c_file)) : new Dictionary<string, string>();
                return s_prefs;
            }
        }

        public static string GetString(string key) { return Prefs.TryGetValue(key, out string v) ? v : string.Empty; }
        public static int GetInt(string key) { return int.TryParse(GetString(key), out int v) ? v : 0; }
        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            File.WriteAllText(c_file, JsonSerializer.Serialize(Prefs));
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            File.WriteAllText(c_file, "{}");
        }
    }

    public static class Screen
    {
        /// <summary>
        /// An empty body here, while Unity changes the screen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Unity opens the URL, while this stub only prints it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[open url] " + url); }
    }

    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int pixelLightCount { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[log] " + message); }
    }

    public class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class AudioClip : Object { }
    public class Sprite : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public void Play() { Console.WriteLine("[sound] " + clip.name); }
        public void Stop() { }
    }
}
