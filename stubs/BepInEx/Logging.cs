// Stand-in for BepInEx's logging (BepInEx.Logging): LogLevel, ManualLogSource (a named source whose
// LogInfo/LogWarning/... lines go to every listener), and the static Logger hub that holds the listeners.
// By default the hub holds one ConsoleLogListener, which prints each line as "[Info   :Ragnaroll] text".
// Tests read the lines back by adding a MemoryLogListener to Logger.Listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        Error,
        Warning,
        Message,
        Info
    }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }

        public LogLevel Level { get; }

        public ManualLogSource Source { get; }

        public string Text => Data == null ? "null" : Data.ToString();

        /// <summary>The line as printed: "[Info   :Ragnaroll] text" (level padded to 7, then the source).</summary>
        public override string ToString() => "[" + Level.ToString().PadRight(7) + ":" + Source.SourceName + "] " + Text;
    }

    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            foreach (ILogListener listener in Logger.Listeners.ToArray()) listener.LogEvent(this, args);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);

        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        public void LogMessage(object data) => Log(LogLevel.Message, data);

        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        public static List<ILogListener> Listeners { get; } = new List<ILogListener> { new ConsoleLogListener() };
    }

    public class ConsoleLogListener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs eventArgs) => System.Console.WriteLine(eventArgs);
    }

    /// <summary>Keeps every line it receives, for tests to read back.</summary>
    public class MemoryLogListener : ILogListener
    {
        private readonly List<LogEventArgs> _events = new List<LogEventArgs>();

        public void LogEvent(object sender, LogEventArgs eventArgs) => _events.Add(eventArgs);

        /// <summary>The lines received so far as printed: "[Info   :Ragnaroll] text".</summary>
        public List<string> Lines => _events.Select(e => e.ToString()).ToList();

        /// <summary>The texts received so far (without level and source).</summary>
        public List<string> Texts => _events.Select(e => e.Text).ToList();

        public void Clear() => _events.Clear();
    }
}
