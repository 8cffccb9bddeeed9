// Stand-in for the Unity engine (UnityEngine): Time (simulated clock), Debug, Application and attributes.
using System;

namespace UnityEngine
{
    /// <summary>Simulated clock: each PlayerLoop.Step advances it by a fixed 1/60 s.</summary>
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;
        internal static double s_Time;

        public static float deltaTime => FrameSeconds;
        public static float unscaledDeltaTime => FrameSeconds;
        public static float time => (float)s_Time;
        public static int frameCount => PlayerLoop.Frame;

        internal static void Advance()
        {
            s_Time += deltaTime;
        }

        internal static void ResetClock()
        {
            s_Time = 0;
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug.Log* call.</summary>
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    /// <summary>Logs to the console (warnings and errors to stderr, with a prefix) and raises Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", string.Empty, null);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", string.Empty, null);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", string.Empty, null);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);

        private static void Write(LogType type, string text, string stackTrace, Exception exception)
        {
            if (type == LogType.Log)
            {
                Console.Out.WriteLine(text);
            }
            else
            {
                Console.Error.WriteLine(type == LogType.Warning ? "Warning: " + text : type == LogType.Exception ? "Exception: " + exception : "Error: " + text);
            }

            Application.RaiseLog(text, stackTrace, type);
        }
    }

    /// <summary>Unity's hook pair around (de)serialization; called by the stand-in's serializer.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // Attributes src puts on fields and classes. Only SerializeField, SerializeReference and
    // FormerlySerializedAs change what the serializer does; the others are inert.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute;

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute;

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SpaceAttribute : PropertyAttribute;

    public class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>The loader also accepts the old name as a JSON property.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute(string oldName) : Attribute
    {
        public string oldName { get; } = oldName;
    }
}

namespace UnityEngine.Events
{
    /// <summary>Placeholder so the namespace exists (src imports it but calls nothing from it).</summary>
    public delegate void UnityAction();
}
