using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace PriroTia.Common
{
    /// <summary>
    /// Static logger that writes to the console, to per-level files under OUTPUT_FOLDER next to the
    /// executing assembly, and to OnMessage listeners. All settings here are process-wide.
    /// </summary>
    public static class Log
    {
        public const string OUTPUT_FOLDER = "Logs";

        private static readonly String BASE_DIRECTORY;


        public static readonly ColorTextWriter StdOutErrorWriter = new(Console.Out, ConsoleColor.Red);

        public static bool ConsoleOutput { get; set; } = true;

        public static bool FileOutput { get; set; } = false;

        public static bool IncludeTimestamps { get; set; } = true;

        private static int _suppressionCount = 0;

        public static int SuppressionCount
        {
            get => Volatile.Read(ref _suppressionCount);
            set => Volatile.Write(ref _suppressionCount, value);
        }


        /// <summary>
        /// When non-null this overrides FileOutput. It is only set to false, when the log folder
        /// cannot be prepared.
        /// </summary>
        private static bool? OverrideFileOutput { get; set; } = null;

        public static readonly LogInstance Instance = new LogInstance();


        internal static readonly JsonSerializerSettings JSON_SETTINGS = new()
        {
            NullValueHandling = NullValueHandling.Ignore
        };


        /// <summary>
        /// Runs once before first use. It creates the log folder and moves the last run's files
        /// aside, so every run starts with empty .log files.
        /// </summary>
        static Log()
        {
            try
            {
                BASE_DIRECTORY = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), OUTPUT_FOLDER);
                if (!Directory.Exists(BASE_DIRECTORY)) Directory.CreateDirectory(BASE_DIRECTORY);

                // Each run renames X.log to X.prev, replacing any older X.prev, so only one
                // earlier run is kept. A file that cannot be moved is skipped, not fatal.
                foreach (string log in Directory.GetFiles(BASE_DIRECTORY, "*.log"))
                    try
                    {
                        string prev_log = Path.ChangeExtension(log, "prev");

                        if (File.Exists(prev_log))
                            File.Delete(prev_log);

                        File.Move(log, prev_log);
                    }
                    catch { }
            }
            catch (Exception)
            {
                // File logging is disabled for the whole process, whatever FileOutput is later set
                // to.
                BASE_DIRECTORY = string.Empty;
                OverrideFileOutput = false;
            }
        }


        /// <summary>
        /// Appends to "&lt;logName&gt;.log". A blank name writes nothing, and I/O failures are
        /// swallowed so logging never throws from here.
        /// </summary>
        private static void LogToFile(string logName, params string[] entries)
        {
            if (string.IsNullOrWhiteSpace(logName))
                return;

            string filePath = Path.Combine(BASE_DIRECTORY, $"{logName}.log");

            try
            {
                File.AppendAllLines(filePath, entries, Encoding.UTF8);
            }
            catch { }
        }


        public static void Debug(object message)
            => Write(Console.Out, message, LogLevel.Debug);

        public static void Message(object message, bool omitTimestamp = false)
            => Write(Console.Out, message, LogLevel.Message, omitTimestamp);

        public static void Message(object message, LogLevel level, bool omitTimestamp = false)
            => Write(Console.Out, message, level, omitTimestamp);

        /// <summary>
        /// With suppress set, the message itself is dropped. Only a counter is raised and a Debug
        /// line noting it is written.
        /// </summary>
        public static void Error(object message, bool suppress = false)
        {
            if (suppress)
            {
                int count = Interlocked.Increment(ref _suppressionCount);
                Debug($"An error was suppressed. Suppression count: {count}");
            }
            else Write(Console.Error, message, LogLevel.Error);
        }

        public static void Error(Exception ex, bool suppress = false)
            => Error(ex as object, suppress);

        public static void Error(Exception ex, string message, bool suppress = false)
            => Error($"{message}{Environment.NewLine}{ex}", suppress);


        /// <summary>
        /// The common path for all levels. A null message becomes "(null)", and NUL characters
        /// become line breaks before trimming.
        /// </summary>
        internal static void Write(TextWriter writer, object message, LogLevel level, bool omitTimestamp = false)
        {
            var text = (message?.ToString()?.Replace("\0", Environment.NewLine).Trim()) ?? "(null)";

            // Timestamps are UTC.
            var line = IncludeTimestamps && !omitTimestamp ? $"[{DateTimeOffset.UtcNow}] {text}" : text;

            if (ConsoleOutput)
            {
                writer.Write("> ");
                writer.WriteLine(line);
            }

            // The file name is the level's name, so each level goes to its own file.
            if (OverrideFileOutput ?? FileOutput)
                LogToFile(EnumEx.GetName(level), line);

            // A throwing listener must not break the caller, so its exception is ignored.
            try
            {
                OnMessage?.Invoke(line, level);
            }
            catch { }
        }


        public static void PostEvent(object message, object source, params string[] tags)
            => PostEvent(message, source, LogLevel.Message, tags);

        public static void PostEvent(object message, object source, LogLevel level, params string[] tags)
            => PostEvent(message, source, level, (IEnumerable<string>)tags);

        /// <summary>
        /// The message is serialized to JSON with null properties omitted, even when no EventPosted
        /// handler is attached.
        /// </summary>
        public static void PostEvent(object message, object source, LogLevel level = LogLevel.Message, IEnumerable<string> tags = null)
        {
            var messageJson = message == null
                ? "(null)"
                : JsonConvert.SerializeObject(value: message, JSON_SETTINGS);

            var sourceText = source?.ToString() ?? "(null)";

            PostEvent(messageJson, sourceText, level, tags);
        }

        public static void PostEvent(string message, string source, LogLevel level = LogLevel.Message, IEnumerable<string> tags = null)
        {
            // With no subscriber, no task is started.
            if (EventPosted is null) return;

            // Handlers run on the thread pool and the caller does not wait. Events posted close
            // together may reach handlers in any order, and handler exceptions are swallowed.
            Task.Factory.StartNew(() =>
            {
                var logEvent = new Event()
                {
                    Message = message,
                    Level   = level,
                    Source  = source,
                    Tags    = tags ?? [],
                };

                try
                {
                    EventPosted(logEvent);
                }
                catch (Exception) { }
            });
        }


        /// <summary>
        /// Raises OnMessage only. There is no console or file output, no NUL replacement and no
        /// trimming. Unlike Write, a listener exception reaches the caller.
        /// </summary>
        public static void InvokeOnMessage(object message, LogLevel level, bool omitTimestamp = false)
        {
            if (OnMessage is null) return;

            var timeString = omitTimestamp
                ? string.Empty
                : $"[{DateTimeOffset.UtcNow}] ";

            OnMessage($"{timeString}{message?.ToString() ?? "(null)"}", level);
        }


        public static event Action<string, LogLevel> OnMessage;

        public static event Action<Event>            EventPosted;
    }

    /// <summary>
    /// Instance-style facade over the static Log. Every instance reads and writes the same shared
    /// settings, counter and events.
    /// </summary>
    public class LogInstance
    {
        public const string OUTPUT_FOLDER = Log.OUTPUT_FOLDER;


        public bool IncludeTimestamps
        {
            get => Log.IncludeTimestamps;
            set => Log.IncludeTimestamps = value;
        }

        public bool ConsoleOutput
        {
            get => Log.ConsoleOutput;
            set => Log.ConsoleOutput = value;
        }

        public bool FileOutput
        {
            get => Log.FileOutput;
            set => Log.FileOutput = value;
        }

        public static int SuppressionCount
        {
            get => Log.SuppressionCount;
            set => Log.SuppressionCount = value;
        }


        public void Debug(object message)
            => Log.Debug(message);

        public void Message(object message, bool omitTimestamp = false)
            => Log.Message(message, omitTimestamp);

        public void Message(object message, LogLevel level, bool omitTimestamp = false)
            => Log.Message(message, level, omitTimestamp);

        public void Error(object message, bool suppress = false)
            => Log.Error(message, suppress: suppress);

        public void Error(Exception ex, bool suppress = false)
            => Log.Error(ex, suppress: suppress);

        public void Error(Exception ex, string message, bool suppress = false)
            => Log.Error(ex, message, suppress: suppress);


        public void PostEvent(object message, object source, params string[] tags)
            => Log.PostEvent(message, source, tags);

        public void PostEvent(object message, object source, LogLevel level, params string[] tags)
            => Log.PostEvent(message, source, level, tags);

        public void PostEvent(object message, object source, LogLevel level = LogLevel.Message, IEnumerable<string> tags = null)
            => Log.PostEvent(message, source, level, tags);

        public void PostEvent(string message, string source, LogLevel level = LogLevel.Message, IEnumerable<string> tags = null)
            => Log.PostEvent(message, source, level, tags);


        public void InvokeOnMessage(object message, LogLevel level, bool omitTimestamp = false)
            => Log.InvokeOnMessage(message, level, omitTimestamp);


        public event Action<string, LogLevel> OnMessage
        {
            add    => Log.OnMessage += value;
            remove => Log.OnMessage -= value;
        }

        public event Action<Event> EventPosted
        {
            add    => Log.EventPosted += value;
            remove => Log.EventPosted -= value;
        }
    }
}
