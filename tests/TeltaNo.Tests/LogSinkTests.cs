using System;
using System.Collections.Generic;
using System.IO;
using App;
using App.Logging;
using App.Logging2;
using Xunit;

namespace TeltaNo.Tests
{
    /// <summary>
    /// Points the shared log targets at the test's own folder.
    /// </summary>
    internal sealed class FolderSink : Logger
    {
        private FolderSink() : base(string.Empty)
        {
        }

        public static void WriteTo(string folder)
        {
            foreach (var target in Targets.Values)
            {
                target.Directory = folder;
            }
        }
    }

    public class LogSinkTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TeltaNo.Tests." + Guid.NewGuid().ToString("N"));

        public LogSinkTests()
        {
            FolderSink.WriteTo(folder);
        }

        public void Dispose()
        {
            FolderSink.WriteTo(string.Empty);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private static string S(int index)
        {
            return Strings.LookupString(index);
        }

        private string FileOf(int level)
        {
            return Path.Combine(folder, S(428) + S(level) + S(440) + DateTime.Now.ToString(S(446)) + S(470));
        }

        [Fact]
        public void WritesAtOrAboveTheMinimumLevelAndRaisesTheEventForEveryLevel()
        {
            var name = "sink." + Guid.NewGuid();
            var logger = Logger.GetLoggerByName(name);
            ILogSink sink = logger;
            var seen = new List<string>();
            sink.Logged += (level, source, text) => seen.Add(level + text);
            logger.MinimumLevel = LogSender.Warning;

            sink.Info("info-line");
            sink.Warn("warn-line");
            sink.Error(new InvalidOperationException("boom"));

            Assert.Same(logger, Logger.GetLoggerByName(name));
            Assert.Equal(name, sink.Category);
            Assert.False(File.Exists(FileOf(318)));
            Assert.Contains("warn-line", File.ReadAllText(FileOf(332)));
            var errors = File.ReadAllText(FileOf(482));
            Assert.Contains(S(312) + typeof(InvalidOperationException).FullName, errors);
            Assert.EndsWith(S(158), errors);
            Assert.Equal(3, seen.Count);
            Assert.EndsWith(S(422) + name + S(422) + "info-line" + S(312), seen[0]);
            Assert.StartsWith(LogSender.Error.ToString(), seen[2]);
        }

        [Fact]
        public void HandlersRunInOrderAThrowingOneDoesNotStopTheRestAndRemoveRemoves()
        {
            var logger = Logger.GetLoggerByName("handlers." + Guid.NewGuid());
            var calls = new List<string>();
            Func<LogSender, Logger, bool> mine = (level, source) => source == logger;
            Action<LogSender, Logger, string> first = (level, source, message) => { calls.Add("first:" + message); throw new InvalidOperationException(); };
            Action<LogSender, Logger, string> second = (level, source, message) => calls.Add("second:" + message);
            Logger.AddHandler(mine, first);
            Logger.AddHandler(mine, second);
            try
            {
                logger.Warn("a");
                Logger.RemoveHandler(mine, first);
                logger.Warn("b");
            }
            finally
            {
                Logger.RemoveHandler(mine, first);
                Logger.RemoveHandler(mine, second);
            }
            logger.Warn("c");

            Assert.Equal(new[] { "first:a", "second:a", "second:b" }, calls);
        }

        [Fact]
        public void MarkerFileLowersTheMinimumLevelAndNullArgumentsThrow()
        {
            File.WriteAllText(S(318), string.Empty);
            try
            {
                Assert.Equal(LogSender.Info, Logger.GetLoggerByName("marker." + Guid.NewGuid()).MinimumLevel);
            }
            finally
            {
                File.Delete(S(318));
            }
            Assert.Equal(LogSender.Error, Logger.GetLoggerByName("plain." + Guid.NewGuid()).MinimumLevel);

            Assert.Throws<ArgumentNullException>(() => Logger.GetLoggerByName(null));
            Assert.Throws<ArgumentNullException>(() => Logger.AddHandler((level, source) => true, null));
        }
    }
}
