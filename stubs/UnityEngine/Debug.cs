// Stand-in for the Unity engine (UnityEngine): Debug. Messages go to standard error, one line each, as Unity
// writes its log; an exception is one line with its stack.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message, "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), "");
        }

        public static void LogException(Exception exception)
        {
            string stack = (exception.StackTrace ?? "").Replace(Environment.NewLine, " |").Replace("\n", " |");
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, stack);
        }

        private static void Write(LogType type, object message, string stack)
        {
            string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " ");
            Console.Error.WriteLine("[" + type + "] " + text + (stack.Length > 0 ? " |" + stack : ""));
            Application.OnLog(text, stack, type);
        }
    }
}
