using System;
using System.IO;
using SelsaRix.InternalLogger;
using Xunit;

namespace SelsaRix.Tests.Base
{
    public class LogTests
    {
        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "selsarix-log-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void LevelFiltersWhatIsWrittenButCountersCountEveryWarningAndError()
        {
            Log.Init(NewFolder(), 1);
            Log.Trace("trace {0}", 1);
            Log.Info("info {0}", 2);
            Log.Warn("warn {0}", 3);
            Log.Error(new InvalidOperationException("boom"), "error {0}", 4);

            var text = File.ReadAllText(Log.GetLogFilePath());
            Assert.DoesNotContain("trace 1", text);
            Assert.Contains("info 2", text);
            Assert.Contains("boom", text);
            Assert.Equal(1, Log.WarnMessageCount);
            Assert.Equal(1, Log.ErrorMessageCount);

            Log.Init(NewFolder(), 0);
            Log.Warn("quiet");
            Assert.False(File.Exists(Log.GetLogFilePath()));
            Assert.Equal(1, Log.WarnMessageCount);
        }

        [Fact]
        public void LinkOverloadsAddTheLogFileToTheList()
        {
            Log.Init(NewFolder(), 1);
            var links = Log.GetLogFilePath(new System.Collections.Generic.List<Tuple<string, string>>());
            Assert.Equal(Log.GetLogFilePath(), Assert.Single(links).Item2);
            Log.InfoPartNumberReport("PN-1 assigned");
            Assert.Contains("PN-1 assigned", File.ReadAllText(Log.GetPnLogFilePath(null)[0].Item2));
        }
    }
}
