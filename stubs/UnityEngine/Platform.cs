// Stand-in for Unity's device side: Application, Screen, Input (quiet unless a test presses), SleepTimeout.
using System;
using System.Collections.Generic;
using System.IO;
namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static string _data;
        /// <summary>A folder of this machine (temp/game-data by default); a test may set another.</summary>
        public static string persistentDataPath
        {
            get { _data ??= Path.Combine(Path.GetTempPath(), "game-data"); Directory.CreateDirectory(_data); return _data; }
            set => _data = value;
        }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor => false;
        public static string version => "1.0";
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit() => Debug.Log("Application.Quit");
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, (bool held, int down, int up)> keys = new Dictionary<KeyCode, (bool, int, int)>();
        /// <summary>Touches reported by touchCount/GetTouch; a test fills it.</summary>
        public static readonly List<Touch> Touches = new List<Touch>();
        /// <summary>Axis values reported by GetAxis; a test sets them.</summary>
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        /// <summary>Holds a key (or mouse button as KeyCode.Mouse0+n) down from the next frame until Release.</summary>
        public static void Press(KeyCode key) => keys[key] = (true, Time.frameCount + 1, -1);
        public static void Release(KeyCode key) => keys[key] = (false, keys.TryGetValue(key, out var k) ? k.down : -1, Time.frameCount + 1);
        internal static void Reset() { keys.Clear(); Touches.Clear(); Axes.Clear(); }
        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out var k) && k.held && k.down <= Time.frameCount;
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.down == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => keys.TryGetValue(key, out var k) && k.up == Time.frameCount;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var v) ? v : 0;
        public static int touchCount => Touches.Count;
        public static Touch GetTouch(int index) => Touches[index];
        public static Vector3 mousePosition { get; set; }
    }
}
