// A plain stand-in for the Unity engine's platform classes (not the engine): the screen, the
// application, the cursor, player prefs and the log, kept as plain state that the host may set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width;
        public static int height;
        public static bool fullScreen;
        public static Resolution[] resolutions = new Resolution[0];
        public static Resolution currentResolution;
        public static int sleepTimeout;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Application
    {
        public static bool isMobilePlatform;
        public static bool isEditor;
        public static string persistentDataPath = ".";

        public static event Action quitting;

        public static void Quit()
        {
            // Only raises quitting, while a Unity player build would then shut down.
            quitting?.Invoke();
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Held in memory only, while Unity stores prefs between runs.
        /// </summary>
        static Dictionary<string, int> values = new Dictionary<string, int>();

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static int GetInt(string key)
        {
            return values.TryGetValue(key, out int value) ? value : 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
