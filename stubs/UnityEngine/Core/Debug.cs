// Stand-in for UnityEngine.Debug (the engine is not available here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Logging to the console; every message is also raised on Application.logMessageReceived.
    /// </summary>
    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), "");
        }

        /// <summary>
        /// The context object is ignored in this stub; Unity uses it to highlight that object when
        /// the message is selected in the Editor console.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Text(message), "");
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), "");
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            if (exception == null)
            {
                LogError("LogException called with a null exception.");
                return;
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        /// <summary>
        /// All the draw calls have empty bodies in this stub; Unity draws these lines in the Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            string prefix;
            switch (type)
            {
                case LogType.Warning:
                    prefix = "[Warning] ";
                    break;
                case LogType.Error:
                case LogType.Assert:
                    prefix = "[Error] ";
                    break;
                case LogType.Exception:
                    prefix = "[Exception] ";
                    break;
                default:
                    prefix = "";
                    break;
            }
            lock (gate)
            {
                Console.Out.WriteLine(prefix + condition + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
                Console.Out.Flush();
            }
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
