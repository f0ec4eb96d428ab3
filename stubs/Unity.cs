// Stand-in for the Unity engine (UnityEngine): only the members the game calls, enough for its code to run.
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float timeScale = 1;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Mathf
    {
        public static float Abs(float f) => System.Math.Abs(f);
        public static float Sqrt(float f) => System.MathF.Sqrt(f);
        public static int FloorToInt(float f) => (int)System.MathF.Floor(f);
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogWarning(object message) => System.Console.WriteLine(message);
        public static void LogError(object message) => System.Console.WriteLine(message);
    }

    public static class Application
    {
        public static string streamingAssetsPath => System.AppContext.BaseDirectory;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for this process, whereas Unity's PlayerPrefs persist between
        /// runs.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key) => values.TryGetValue(key, out var v) ? (int)v : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key) => values.TryGetValue(key, out var v) ? (string)v : "";
        public static void SetString(string key, string value) => values[key] = value;
    }

    public class Object
    {
        public string name;
        /// <summary>
        /// Destroy does nothing here, whereas Unity destroys the object.
        /// </summary>
        public static void Destroy(Object obj) { }
        public static void DontDestroyOnLoad(Object obj) { }
    }

    public class MonoBehaviour : Object { }

    public class Transform
    {
        public Transform parent;
    }

    public class GameObject : Object
    {
        public readonly Transform transform = new Transform();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) => this.name = name;

        public void SetActive(bool value) => activeSelf = value;
    }

    public class AudioSource
    {
        public float pitch = 1;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop or Pause, whereas in Unity it turns false when the clip
        /// ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }
}
