// Stand-in for Unity's device side: Application, Screen, Input (what a caller holds, sets or touches), SleepTimeout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { Escape = 27, Space = 32, E = 101, H = 104, K = 107, P = 112, X = 120, End = 279 }

    /// <summary>
    /// The device's input as a caller (a test, a driver) sets it: keys held and let go, axes, fingers put down, moved
    /// and lifted. Each change shows from the next frame, as a device's would.
    /// </summary>
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> released = new Dictionary<KeyCode, int>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<(int Id, Vector2 Position, int Down, int Moved, int Up)> fingers = new List<(int, Vector2, int, int, int)>();
        /// <summary>GetKeyUp reports the key in the next frame.</summary>
        public static void Release(KeyCode key) { held.Remove(key); released[key] = Time.frameCount + 1; }
        public static void Hold(KeyCode key) => held.Add(key);
        /// <summary>The axis (e.g. "Horizontal", the stick's x) reads this value until set again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        /// <summary>Puts the finger down at the position, or moves it there if it is down.</summary>
        public static void Touch(int fingerId, Vector2 position)
        {
            var i = fingers.FindIndex(f => f.Id == fingerId && f.Up == 0);
            if (i < 0) fingers.Add((fingerId, position, Time.frameCount + 1, 0, 0));
            else fingers[i] = (fingerId, position, fingers[i].Down, Time.frameCount + 1, 0);
        }
        public static void Lift(int fingerId)
        {
            var i = fingers.FindIndex(f => f.Id == fingerId && f.Up == 0);
            if (i >= 0) fingers[i] = (fingerId, fingers[i].Position, fingers[i].Down, fingers[i].Moved, Time.frameCount + 1);
        }
        internal static void Reset() { released.Clear(); held.Clear(); axes.Clear(); fingers.Clear(); }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.TryGetValue(key, out var frame) && frame == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => false;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0;
        static List<Touch> Touches()
        {
            var now = Time.frameCount;
            fingers.RemoveAll(f => f.Up != 0 && f.Up < now);
            return fingers.Where(f => f.Down <= now).Select(f => new Touch
            {
                fingerId = f.Id, position = f.Position,
                phase = f.Down == now ? TouchPhase.Began : f.Up == now ? TouchPhase.Ended : f.Moved == now ? TouchPhase.Moved : TouchPhase.Stationary
            }).ToList();
        }
        public static int touchCount => Touches().Count;
        public static Touch GetTouch(int index) => Touches()[index];
    }
}
