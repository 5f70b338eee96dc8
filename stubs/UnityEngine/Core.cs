// Stand-in for Unity's engine services (Time, Application, Debug, Resources) and the attributes
// the scripts carry, which here only mark the code as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public static class Time {
        /// <summary>
        /// Time values change only when the host calls PlayerLoop.Frame, by the deltaTime passed to
        /// it, or PlayerLoop.Reset, which zeroes them; Unity advances them from elapsed real time
        /// each frame.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum ThreadPriority {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Always true in this stub; Unity gives false in the Editor outside Play Mode.
        /// </summary>
        public static bool isPlaying => true;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        internal static void ClearLogHandlers() => logMessageReceived = null;

        internal static void Notify(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    /// <summary>Writes to the console and raises Application.logMessageReceived.</summary>
    public static class Debug {
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// Every overload that takes a context drops it in this stub; Unity uses the context to
        /// highlight that object when the console entry is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message) {
            var text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            // The stack trace passed to logMessageReceived is always empty in this stub; Unity
            // fills it in as its stack trace logging settings allow.
            Application.Notify(text, "", type);
        }
    }

    public static class Resources {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        static Resources() {
            PlayerLoop.onReset += assets.Clear;
        }

        /// <summary>
        /// Stand-in only: the host puts an asset (see PlayerLoop.NewAsset) under a Resources path,
        /// as the build would.
        /// </summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        public static Object Load(string path) => assets.TryGetValue(path, out var asset) && asset ? asset : null;

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    /// <summary>
    /// Has no members in this stub; Unity's Animator plays animation controllers.
    /// </summary>
    public class Animator : Behaviour {
    }

    public abstract class PropertyAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute {
        public readonly string header;

        public HeaderAttribute(string header) {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max) {
            this.min = min;
            this.max = max;
        }
    }

    public sealed class ColorUsageAttribute : PropertyAttribute {
        public readonly bool showAlpha;
        public readonly bool hdr;

        public ColorUsageAttribute(bool showAlpha, bool hdr) {
            this.showAlpha = showAlpha;
            this.hdr = hdr;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute {
        public readonly string menuItem;

        public ContextMenu(string itemName) {
            menuItem = itemName;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute {
    }

    /// <summary>AddComponent adds the required types first, when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public readonly Type[] types;

        public RequireComponent(Type requiredComponent) {
            types = new[] { requiredComponent };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) {
            types = new[] { requiredComponent, requiredComponent2 };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) {
            types = new[] { requiredComponent, requiredComponent2, requiredComponent3 };
        }
    }
}
