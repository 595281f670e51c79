// Stand-in for BepInEx's logging (BepInEx.Logging): LogLevel, ManualLogSource (a named source whose
// LogInfo/LogWarning/... lines go to every listener), and the static Logger hub that holds the listeners.
// By default the hub holds one ConsoleLogListener, which prints each line as "[Info   :Ragnaroll] text".
// Tests read the lines back by adding a MemoryLogListener to Logger.Listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx.Logging
{
    /// <summary>Severity of a log line; flags, so a listener can filter on several at once.</summary>
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }

    /// <summary>One logged line: who logged it, at which level, and what.</summary>
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }

        public LogLevel Level { get; }

        public ILogSource Source { get; }

        /// <summary>The logged object as text ("null" for null).</summary>
        public string Text
        {
            get { return Data == null ? "null" : Data.ToString(); }
        }

        /// <summary>The line as printed: "[Info   :Ragnaroll] text" (level padded to 7, then the source).</summary>
        public override string ToString()
        {
            string sourceName = Source == null ? "?" : Source.SourceName;
            return "[" + Level.ToString().PadRight(7) + ":" + sourceName + "] " + Text;
        }
    }

    /// <summary>Something that logs lines.</summary>
    public interface ILogSource
    {
        string SourceName { get; }

        event EventHandler<LogEventArgs> LogEvent;
    }

    /// <summary>Something that receives every logged line.</summary>
    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    /// <summary>A named log source that the code logs through by hand.</summary>
    public class ManualLogSource : ILogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        /// <summary>Raised for each line this source logs (before the hub's listeners get it).</summary>
        public event EventHandler<LogEventArgs> LogEvent;

        public void Log(LogLevel level, object data)
        {
            LogEventArgs args = new LogEventArgs(data, level, this);
            EventHandler<LogEventArgs> handler = LogEvent;
            if (handler != null)
            {
                handler(this, args);
            }
            Logger.Broadcast(this, args);
        }

        public void LogFatal(object data)
        {
            Log(LogLevel.Fatal, data);
        }

        public void LogError(object data)
        {
            Log(LogLevel.Error, data);
        }

        public void LogWarning(object data)
        {
            Log(LogLevel.Warning, data);
        }

        public void LogMessage(object data)
        {
            Log(LogLevel.Message, data);
        }

        public void LogInfo(object data)
        {
            Log(LogLevel.Info, data);
        }

        public void LogDebug(object data)
        {
            Log(LogLevel.Debug, data);
        }
    }

    /// <summary>
    /// The hub: every line of every ManualLogSource goes to each listener in Listeners, in order.
    /// Listeners starts with one ConsoleLogListener; add or remove listeners freely (lock on the list
    /// when doing so from several threads).
    /// </summary>
    public static class Logger
    {
        public static List<ILogListener> Listeners { get; } = new List<ILogListener> { new ConsoleLogListener() };

        /// <summary>A new source with this name (same as new ManualLogSource(name)).</summary>
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }

        internal static void Broadcast(object sender, LogEventArgs args)
        {
            ILogListener[] snapshot;
            lock (Listeners)
            {
                snapshot = Listeners.ToArray();
            }
            foreach (ILogListener listener in snapshot)
            {
                listener.LogEvent(sender, args);
            }
        }
    }

    /// <summary>Prints each line to the console (standard output), formatted as LogEventArgs.ToString().</summary>
    public class ConsoleLogListener : ILogListener
    {
        /// <summary>Levels printed; the others are ignored.</summary>
        public LogLevel DisplayedLevels { get; set; } = LogLevel.All;

        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            if ((eventArgs.Level & DisplayedLevels) == 0)
            {
                return;
            }
            System.Console.WriteLine(eventArgs.ToString());
        }
    }

    /// <summary>Keeps every line it receives, for tests to read back.</summary>
    public class MemoryLogListener : ILogListener
    {
        private readonly List<LogEventArgs> _events = new List<LogEventArgs>();

        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            lock (_events)
            {
                _events.Add(eventArgs);
            }
        }

        /// <summary>A copy of the lines received so far, in order.</summary>
        public List<LogEventArgs> Events
        {
            get
            {
                lock (_events)
                {
                    return _events.ToList();
                }
            }
        }

        /// <summary>The lines received so far as printed: "[Info   :Ragnaroll] text".</summary>
        public List<string> Lines
        {
            get { return Events.Select(e => e.ToString()).ToList(); }
        }

        /// <summary>The texts received so far (without level and source).</summary>
        public List<string> Texts
        {
            get { return Events.Select(e => e.Text).ToList(); }
        }

        public void Clear()
        {
            lock (_events)
            {
                _events.Clear();
            }
        }
    }
}
