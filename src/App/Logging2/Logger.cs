using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using App.Logging;

namespace App.Logging2
{
    /// <summary>
    /// Debug logger. New loggers are created by the GetLogger static methods, the class can also be
    /// specialized by inheriting from it.
    /// Writing to the log opens the file in append mode, writes the message, and closes it again.
    /// This is a thread-safe, but a slow operation.
    /// </summary>
    internal class Logger : ILogSink
    {
        protected static readonly Dictionary<string, Lazy<Logger>> Loggers = new Dictionary<string, Lazy<Logger>>();

        protected static readonly IReadOnlyDictionary<LogSender, LogTarget> Targets = new Dictionary<LogSender, LogTarget>
        {
            { LogSender.Info, new LogTarget(Strings.LookupString(318)) },
            { LogSender.Warning, new LogTarget(Strings.LookupString(332)) },
            { LogSender.Error, new LogTarget(Strings.LookupString(482)) }
        };

        private static readonly LinkedList<KeyValuePair<Func<LogSender, Logger, bool>, Action<LogSender, Logger, string>>> sGlobalHandlers =
            new LinkedList<KeyValuePair<Func<LogSender, Logger, bool>, Action<LogSender, Logger, string>>>();

        private string mName;

        public event Action<LogSender, Logger, string> Logged;

        public LogSender Level { get; set; }

        public LogSender MinimumLevel { get; set; }

        protected string Name
        {
            set { mName = value; }
        }

        public string Category
        {
            get { return mName; }
        }

        protected Logger(string name)
        {
            Level = LogSender.Warning;
            MinimumLevel = LogSender.Error;
            Name = name;

            // The marker files are checked once, when the logger is built. Loggers are cached for
            // the process lifetime, so creating or deleting a marker later has no effect on them.
            // The Info marker wins when both markers exist.
            if (File.Exists(Strings.LookupString(318)))
            {
                MinimumLevel = LogSender.Info;
                return;
            }

            if (File.Exists(Strings.LookupString(332)))
            {
                MinimumLevel = LogSender.Warning;
                return;
            }

            // Default
            MinimumLevel = LogSender.Error;
        }

        /// <summary>
        /// Gets a logger for the type specified in the method's generic argument and returns it.
        /// </summary>
        public static Logger GetLogger<TYPE>()
        {
            return GetLoggerByType(typeof (TYPE));
        }

        /// <summary>
        /// Gets a logger for the specified type and returns it.
        /// </summary>
        public static Logger GetLoggerByType(Type component)
        {
            return GetLoggerByName(component.FullName);
        }

        /// <summary>
        /// Gets a logger for the component specified by 'componentName' and returns it.
        /// </summary>
        public static Logger GetLoggerByName(string componentName)
        {
            // Prevent more than one context being created for the same source (FullName) in different 
            // threads.
            if (componentName == null)
                throw new ArgumentNullException(Strings.LookupString(344));
            Logger ret = null;

            lock (Loggers)
            {
                if (Loggers.ContainsKey(componentName))
                {
                    ret = Loggers[componentName].Value;
                }

                if (ret == null)
                {
                    ret = new Logger(componentName);
                    // The Lazy only wraps the instance already built under the lock, so each name
                    // always maps to exactly one Logger.
                    Loggers.Add(componentName, new Lazy<Logger>(() => ret));
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds a callback which is invoked for every logged message for which the gate condition returns true.
        /// The callback receives the level, the logger and the message as arguments.
        /// </summary>
        public static void AddHandler(Func<LogSender, Logger, bool> gateCondition,
                                      Action<LogSender, Logger, string> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(Strings.LookupString(356));
            // Entries run in the order they were added. Duplicates are kept, and each one runs.
            lock (sGlobalHandlers)
                sGlobalHandlers.AddLast(new KeyValuePair<Func<LogSender, Logger, bool>, Action<LogSender, Logger, string>>(gateCondition, handler));
        }


        /// <summary>
        /// Removes a handler that was added together with the same gate condition.
        /// </summary>
        public static void RemoveHandler(Func<LogSender, Logger, bool> gateCondition,
                                         Action<LogSender, Logger, string> handler)
        {
            // Matches only an entry whose gate and handler both equal the given delegates. Only
            // the first such entry is removed.
            lock (sGlobalHandlers)
                sGlobalHandlers.Remove(new KeyValuePair<Func<LogSender, Logger, bool>, Action<LogSender, Logger, string>>(gateCondition, handler));
        }

        public void Error(string text)
        {
            Error(text, null);
        }

        public void Error(Exception e)
        {
            Error(string.Empty, e);
        }

        public void Error(string text, Exception exception)
        {
            LogMessage(LogSender.Error, text, exception);
        }

        public void Warn(string text)
        {
            Warn(text, null);
        }

        public void Warn(Exception e)
        {
            Warn(string.Empty, e);
        }

        public void Warn(string text, Exception exception)
        {
            LogMessage(LogSender.Warning, text, exception);
        }

        public void Info(string text)
        {
            Info(text, null);
        }


        public void Info(Exception e)
        {
            Info(string.Empty, e);
        }


        public void Info(string text, Exception exception)
        {
            LogMessage(LogSender.Info, text, exception);
        }


        /// <summary>
        /// Formats DateTime.Now + seperator + Category + seperator + Text + exception.ToString(). 
        /// </summary>
        public string BuildMessage(string msg)
        {
            return BuildMessage(msg, null);
        }

        /// <summary>
        /// Formats DateTime.Now + seperator + Category + seperator + Text + exception.ToString(). 
        /// </summary>
        public string BuildMessage(string msg, Exception e)
        {
            // A null exception concatenates as empty text. The timestamp is formatted with the
            // current culture.
            return DateTime.Now.ToString(Strings.LookupString(372), CultureInfo.CurrentCulture) + Strings.LookupString(422) + Category + Strings.LookupString(422) + msg + Strings.LookupString(312) + (e != null ? e.ToString() : null);
        }

        /// <summary>
        /// Called for every logged message after the Logged event. Override to implement custom processing 
        /// of the message.
        /// </summary>
        protected virtual void OnLogged(LogSender level, string msg, Exception error)
        {
        }
        

        void LogMessage(LogSender level, string msg, Exception error)
        {
            // Use a try block to intercept hard crashes due to error logging.
            try
            {
                string FormattedString = null;

                // Relies on LogSender values rising from Info to Error, so MinimumLevel Warning
                // lets Warning and Error through and drops Info.
                if (level >= MinimumLevel)
                {
                    // A level missing from Targets throws here. The outer catch then drops the
                    // Logged event, OnLogged and the global handlers for that message as well.
                    var dbg = Targets[level];

                    FormattedString = BuildMessage(msg, error);
                    // Targets are static and shared by all loggers. This lock serializes writes to
                    // one severity's file within the process.
                    lock (dbg)
                    {
                        try
                        {
                            // Directory is empty unless set, and Path.Combine then yields a path
                            // relative to the working directory. The date text is part of the file
                            // name, so a new file starts whenever that formatted date changes.
                            File.AppendAllText(Path.Combine(dbg.Directory,
                                                                   Strings.LookupString(428) +
                                                                   dbg.Name + Strings.LookupString(440) +
                                                                   DateTime.Now.ToString(Strings.LookupString(446)) + Strings.LookupString(470)),
                                                      FormattedString + Strings.LookupString(158));
                        }
                        catch (DirectoryNotFoundException)
                        {
                            try
                            {
                                // The directory is created and the write is retried once. A second
                                // failure drops the line silently.
                                Directory.CreateDirectory(dbg.Directory);
                                File.AppendAllText(Path.Combine(dbg.Directory,
                                                                        Strings.LookupString(428) +
                                                                        dbg.Name + Strings.LookupString(440) +
                                                                        DateTime.Now.ToString(Strings.LookupString(446)) + Strings.LookupString(470)),
                                                        FormattedString + Strings.LookupString(158));
                            }
                            catch
                            {
                            }
                        }
                        catch
                        {
                        }
                    }
                }


                // Logged fires even for messages below MinimumLevel. The text is formatted here
                // only if the file branch did not already format it. An exception thrown by a
                // subscriber skips OnLogged and all global handlers.
                if (Logged != null)
                {
                    FormattedString = FormattedString ?? BuildMessage(msg, error);
                    Logged(level, this, FormattedString);
                }


                // Runs for every level, whether or not the message was written to a file.
                OnLogged(level, msg, error);

                // Invoke the global handlers in the order they were assigned, from a copy taken
                // under the lock so that adding or removing one meanwhile cannot break the loop.
                // Every exception is caught.
                KeyValuePair<Func<LogSender, Logger, bool>, Action<LogSender, Logger, string>>[] handlers;
                lock (sGlobalHandlers)
                    handlers = sGlobalHandlers.ToArray();
                foreach (var entry in handlers)
                {
                    try
                    {
                        // A null gate throws here, so its handler never runs. Any exception is
                        // swallowed and the remaining handlers still run. Handlers receive the raw
                        // message, not the formatted one.
                        if (entry.Key(level, this))
                            entry.Value(level, this, msg);
                    }
                    catch
                    {
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Instances double as lock objects for their file.
        /// </summary>
        internal class LogTarget
        {
            public LogTarget(string name)
            {
                Directory = string.Empty;
                Name = name;
            }

            public string Name { get; }

            public string Directory { get; set; }

            public override string ToString()
            {
                return Directory;
            }
        }
    }
}
