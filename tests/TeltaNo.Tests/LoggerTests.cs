using System;
using System.Collections.Generic;
using System.IO;
using LicenseValidation;
using Logging;
using Xunit;

namespace TeltaNo.Tests
{
    /// <summary>
    /// Points the shared log targets at the test's own folder.
    /// </summary>
    internal sealed class FolderLogger : Logging2.Logger
    {
        private FolderLogger() : base(string.Empty)
        {
        }

        public static void WriteTo(string folder)
        {
            foreach (var target in targets.Values)
            {
                target.Path = folder;
            }
        }
    }

    public class LoggerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TeltaNo.Tests." + Guid.NewGuid().ToString("N"));

        public LoggerTests()
        {
            FolderLogger.WriteTo(folder);
        }

        public void Dispose()
        {
            FolderLogger.WriteTo(string.Empty);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private static string L(int index)
        {
            return LicenseChecker.LookupString(index);
        }

        private string FileOf(int level)
        {
            return Path.Combine(folder, L(4710) + L(level) + L(4722) + DateTime.Now.ToString(L(4728)) + L(4752));
        }

        [Fact]
        public void WritesAtOrAboveTheFileLevelAndRaisesTheEventForEveryLevel()
        {
            var name = "file." + Guid.NewGuid();
            var logger = Logging2.Logger.GetInstance(name);
            ILogger log = logger;
            var seen = new List<string>();
            Action<LogLevel, Logging2.Logger, string> handler = (level, source, text) => seen.Add(level + text);
            log.MessageLogged += handler;
            logger.FileLevel = LogLevel.Warning;

            log.LogInfo("info-line");
            log.LogWarning("warning-line");
            log.LogError("error-line", new InvalidOperationException("boom"));
            log.MessageLogged -= handler;
            log.LogError("unheard");

            Assert.Same(logger, Logging2.Logger.GetInstance(name));
            Assert.False(File.Exists(FileOf(4600)));
            Assert.Contains("warning-line", File.ReadAllText(FileOf(4614)));
            var errors = File.ReadAllText(FileOf(4772));
            Assert.Contains("error-line" + L(354) + typeof(InvalidOperationException).FullName, errors);
            Assert.EndsWith(L(4764), errors);
            Assert.Equal(3, seen.Count);
            Assert.EndsWith(L(4704) + name + L(4704) + "info-line" + L(354), seen[0]);
            Assert.StartsWith(LogLevel.Warning.ToString(), seen[1]);
        }

        [Fact]
        public void FiltersRunInOrderAThrowingOneDoesNotStopTheRestAndRemoveRemoves()
        {
            var logger = Logging2.Logger.GetInstance("filters." + Guid.NewGuid());
            var calls = new List<string>();
            Func<LogLevel, Logging2.Logger, bool> mine = (level, source) => source == logger;
            Action<LogLevel, Logging2.Logger, string> first = (level, source, message) => { calls.Add("first:" + message); throw new InvalidOperationException(); };
            Action<LogLevel, Logging2.Logger, string> second = (level, source, message) => calls.Add("second:" + message);
            Logging2.Logger.AddFilter(mine, first);
            Logging2.Logger.AddFilter(mine, second);
            try
            {
                logger.LogInfo("a");
                Logging2.Logger.RemoveFilter(mine, first);
                logger.LogInfo("b");
            }
            finally
            {
                Logging2.Logger.RemoveFilter(mine, first);
                Logging2.Logger.RemoveFilter(mine, second);
            }
            logger.LogInfo("c");

            Assert.Equal(new[] { "first:a", "second:a", "second:b" }, calls);
        }

        [Fact]
        public void MarkerFileRaisesTheFileLevelAndNullArgumentsThrow()
        {
            File.WriteAllText(L(4614), string.Empty);
            try
            {
                Assert.Equal(LogLevel.Warning, Logging2.Logger.GetInstance("marker." + Guid.NewGuid()).FileLevel);
            }
            finally
            {
                File.Delete(L(4614));
            }
            Assert.Equal(LogLevel.Error, Logging2.Logger.GetInstance("plain." + Guid.NewGuid()).FileLevel);

            Assert.Throws<ArgumentNullException>(() => Logging2.Logger.GetInstance(null));
            Assert.Throws<ArgumentNullException>(() => Logging2.Logger.AddFilter((level, source) => true, null));
        }
    }
}
