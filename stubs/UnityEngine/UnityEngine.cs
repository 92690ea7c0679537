// Stand-in for the Unity engine, which hosts this library and is not rebuilt here: only the
// engine members that src/ uses, each doing plain work in place of the engine's. There is no
// frame loop, so whoever plays the engine (the example, a test) sets Time.deltaTime and
// AsyncOperation.isDone.
using System;
using System.Diagnostics;
using System.Text.Json;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        /// <summary>
        /// The maximum is excluded.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        private static readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)_stopwatch.Elapsed.TotalSeconds;

        public static float deltaTime { get; set; } = 1f / 60f;
    }

    public static class JsonUtility
    {
        // JsonUtility serializes fields, not only properties.
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), _options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _options);
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);

        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HideInCallstackAttribute : Attribute
    {
    }
}

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute
    {
    }
}
