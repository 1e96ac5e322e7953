/*
 * Keeps one shared logger per name and records each message in up to four places: a dated file, an
 * event, a virtual hook, and a global list of filters. GetInstance stores loggers in a static
 * dictionary under a lock, and ForType and ForTypeName use a type's full name as the key. Every
 * Info, Warning and Error call goes through Write, which picks a shared LogTarget by level and
 * appends the formatted line under a lock on that target. Filters are static, shared by every
 * logger and guarded by a lock on their list.
 */
namespace Logging2 {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using LicenseValidation;
    using Logging;

    internal class Logger : ILogger {
        protected static readonly Dictionary<string, Lazy<Logger>> instances = new Dictionary
            <string, Lazy<Logger>>();

        /// <summary>
        /// There is one target per level, shared by every logger. Write indexes this by level, so
        /// only these three levels can reach a file, and the lock on a target keeps appends from
        /// different loggers to that file one at a time.
        /// </summary>
        protected static readonly IReadOnlyDictionary<LogLevel, LogTarget> targets = new
            Dictionary<LogLevel, LogTarget> {
                {
                    LogLevel.Info,
                    new LogTarget(LicenseChecker.LookupString(4600))
                },
                {
                    LogLevel.Warning,
                    new LogTarget(LicenseChecker.LookupString(4614))
                },
                {
                    LogLevel.Error,
                    new LogTarget(LicenseChecker.LookupString(4772))
                }
            };

        /// <summary>
        /// Each entry pairs a predicate with an action in insertion order. The same pair may be
        /// added twice, and then its action runs once per copy.
        /// </summary>
        private static readonly LinkedList<KeyValuePair<Func<LogLevel, Logger, bool>, Action<LogLevel, Logger, string>>
            > filters = new LinkedList
                <KeyValuePair<Func<LogLevel, Logger, bool>, Action<LogLevel, Logger, string>>>();

        private LogLevel consoleLevel;
        private string name;
        private LogLevel fileLevel;

        protected Logger(string name) {
            consoleLevel = LogLevel.Warning;
            fileLevel = LogLevel.Error;
            Name = name;
            // The file level is set once here. If a file exists at the path named by the Info
            // target's string, Info and above go to file; else if one exists for the Warning
            // target's string, Warning and above; otherwise only Error.
            if (File.Exists(LicenseChecker.LookupString(4600))) {
                FileLevel = LogLevel.Info;
                return;
            }

            if (File.Exists(LicenseChecker.LookupString(4614))) {
                FileLevel = LogLevel.Warning;
                return;
            }

            FileLevel = LogLevel.Error;
        }

        public event Action<LogLevel, Logger, string> MessageLogged;

        public LogLevel ConsoleLevel {
            get => consoleLevel;
            set => consoleLevel = value;
        }

        public string Name {
            get => name;
            protected set => name = value;
        }

        public LogLevel FileLevel {
            get => fileLevel;
            set => fileLevel = value;
        }

        public static Logger ForType<T>() {
            return ForTypeName(typeof(T));
        }

        public static Logger ForTypeName(Type type) {
            return GetInstance(type.FullName);
        }

        public static Logger GetInstance(string name) {
            if (name == null) {
                throw new ArgumentNullException(LicenseChecker.LookupString(4626));
            }

            // A name seen before returns the stored logger, so callers using one name share its
            // levels and event handlers. The Lazy wraps an instance that is already built, so
            // Value just returns it.
            Logger instance = null;
            lock (instances) {
                if (instances.ContainsKey(name)) {
                    instance = instances[name].Value;
                }

                if (instance != null) {
                    return instance;
                }

                instance = new Logger(name);
                instances.Add(name, new Lazy<Logger>(() => instance));
            }

            return instance;
        }

        public static void AddFilter(Func<LogLevel, Logger, bool> predicate, Action<LogLevel, Logger, string> action) {
            if (action == null) {
                throw new ArgumentNullException(LicenseChecker.LookupString(4638));
            }

            lock (filters) {
                filters.AddLast(new KeyValuePair<Func<LogLevel, Logger, bool>, Action<LogLevel, Logger, string>>(predicate, action));
            }
        }

        /// <summary>
        /// Removal matches by pair equality, which compares both delegates, so the caller must pass
        /// the same predicate and action it added. Only the first matching entry is removed, and a
        /// pair that isn't there changes nothing.
        /// </summary>
        public static void RemoveFilter(Func<LogLevel, Logger, bool> predicate, Action<LogLevel, Logger, string> action) {
            lock (filters) {
                filters.Remove(new KeyValuePair<Func<LogLevel, Logger, bool>, Action<LogLevel, Logger, string>>(predicate, action));
            }
        }

        protected virtual void OnLogged(LogLevel level, string message, Exception exception) {
        }

        #region Recording

        public void LogInfo(string message) {
            LogInfo(message, null);
        }

        public void LogInfo(Exception exception) {
            LogInfo(string.Empty, exception);
        }

        public void LogInfo(string message, Exception exception) {
            Write(LogLevel.Info, message, exception);
        }

        public void LogWarning(string message) {
            LogWarning(message, null);
        }

        public void LogWarning(Exception exception) {
            LogWarning(string.Empty, exception);
        }

        public void LogWarning(string message, Exception exception) {
            Write(LogLevel.Warning, message, exception);
        }

        public void LogError(string message) {
            LogError(message, null);
        }

        public void LogError(Exception exception) {
            LogError(string.Empty, exception);
        }

        public void LogError(string message, Exception exception) {
            Write(LogLevel.Error, message, exception);
        }

        public string FormatMessage(string message) {
            return FormatMessage(message, null);
        }

        /// <summary>
        /// Joins the current local time, the logger name, the message and the exception with
        /// looked-up separators. A null exception adds nothing after the last separator, because
        /// string concatenation treats null as empty.
        /// </summary>
        public string FormatMessage(string message, Exception exception) {
            return DateTime.Now.ToString(LicenseChecker.LookupString(4654),
                       CultureInfo.CurrentCulture) +
                   LicenseChecker.LookupString(4704) + Name +
                   LicenseChecker.LookupString(4704) + message +
                   LicenseChecker.LookupString(354) + exception;
        }

        /// <summary>
        /// The steps run in a fixed order: file append, MessageLogged, OnLogged, then filters. The
        /// outer catch makes any failure end the call quietly instead of reaching the caller.
        /// </summary>
        private void Write(LogLevel level, string message, Exception exception) {
            try {
                string text = null;
                // This relies on LogLevel ordering: with FileLevel at Warning, Warning and Error
                // are written and Info is skipped.
                if (level >= FileLevel) {
                    LogTarget target = targets[level];
                    text = FormatMessage(message, exception);
                    lock (target) {
                        try {
                            // The file name embeds the current date in a looked-up format, so a
                            // new file starts whenever the formatted date text changes. While Path
                            // is empty, Path.Combine returns the name alone.
                            File.AppendAllText(
                                Path.Combine(target.Path,
                                    LicenseChecker.LookupString(4710) + target.FileName +
                                    LicenseChecker.LookupString(4722) +
                                    DateTime.Now.ToString(LicenseChecker.LookupString(4728)) +
                                    LicenseChecker.LookupString(4752)),
                                text + LicenseChecker.LookupString(4764));
                        } catch (DirectoryNotFoundException) {
                            // Only a missing directory gets a single retry after the directory is
                            // created. Any other failure, or a failure on the retry, drops the
                            // file write but still lets listeners run.
                            try {
                                Directory.CreateDirectory(target.Path);
                                File.AppendAllText(
                                    Path.Combine(target.Path,
                                        LicenseChecker.LookupString(4710) + target.FileName +
                                        LicenseChecker.LookupString(4722) +
                                        DateTime.Now.ToString(LicenseChecker.LookupString(4728)) +
                                        LicenseChecker.LookupString(4752)),
                                    text + LicenseChecker.LookupString(4764));
                            } catch {
                            }
                        } catch {
                        }
                    }
                }

                if (MessageLogged != null) {
                    // Reuses the text already built for the file when there is one, so a message
                    // is formatted at most once.
                    text = text ?? FormatMessage(message, exception);
                    MessageLogged(level, this, text);
                }

                OnLogged(level, message, exception);

                // The filters are copied under the lock, so adding or removing one meanwhile cannot
                // break this loop.
                KeyValuePair<Func<LogLevel, Logger, bool>, Action<LogLevel, Logger, string>>[] snapshot;
                lock (filters) {
                    snapshot = filters.ToArray();
                }

                // Each filter runs in its own try, so a predicate or action that throws skips only
                // that filter. Actions receive the raw message, not the formatted line.
                foreach (KeyValuePair<Func<LogLevel, Logger, bool>, Action<LogLevel,
                    Logger, string>> filter in snapshot) {
                    try {
                        if (filter.Key(level, this)) {
                            filter.Value(level, this, message);
                        }
                    } catch {
                    }
                }
            } catch {
            }
        }

        #endregion

        /// <summary>
        /// Holds a level's file name, fixed at construction, and a settable directory that starts
        /// empty. ToString returns that directory.
        /// </summary>
        internal class LogTarget {
            private readonly string fileName;
            private string path;

            public LogTarget(string fileName) {
                path = string.Empty;
                this.fileName = fileName;
            }

            public string FileName => fileName;

            public string Path {
                get => path;
                set => path = value;
            }

            public override string ToString() {
                return Path;
            }
        }
    }
}
