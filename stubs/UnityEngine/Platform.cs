// Stand-in for Unity's device side: Application, Screen, Input (quiet but for a key a test releases), SleepTimeout.
using System;
using System.Collections.Generic;
using System.IO;
namespace UnityEngine
{
    public enum RuntimePlatform { Android = 11 }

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
        public static RuntimePlatform platform => RuntimePlatform.Android;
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
        public int fingerId { get; }
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public enum KeyCode { Escape = 27, Space = 32, E = 101, H = 104, K = 107, P = 112, X = 120, End = 279 }

    /// <summary>No device input: no key is held, no touch, no axis; only a key a test lets go of (Release) is reported up.</summary>
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> released = new Dictionary<KeyCode, int>();
        /// <summary>GetKeyUp reports the key in the next frame.</summary>
        public static void Release(KeyCode key) => released[key] = Time.frameCount + 1;
        internal static void Reset() => released.Clear();
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => released.TryGetValue(key, out var frame) && frame == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => false;
        public static float GetAxis(string axisName) => 0;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
    }
}
