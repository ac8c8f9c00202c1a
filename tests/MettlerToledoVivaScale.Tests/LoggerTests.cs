/*
 * Checks that Logger appends timestamped lines, tagged by level, to scale_log.txt, and that Dump
 * overwrites its file in the log folder.
 */
using System;
using System.IO;
using SYRIVO.SambaModules.MettlerToledoVivaScale;
using Xunit;

namespace MettlerToledoVivaScale.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void EntriesAreAppendedToTheLogTaggedByLevel()
        {
            var error = new InvalidOperationException("Port gone");

            var logged = Module.Logged(() =>
            {
                Logger.Log(Logger.Level.Info, "Scale ready");
                Logger.Log(Logger.Level.Fatal, error);
                Logger.Log(Logger.Level.Warning, "Read failed", error);
            });

            // Index 1 holds the fatal header and index 2 the exception's text; the warning is
            // expected at index 4.
            var lines = logged.Split(Environment.NewLine);
            // A timestamp to milliseconds, two spaces, the bracketed level, two spaces, then the
            // text.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}  \[INFO\]  Scale ready$", lines[0]);
            Assert.EndsWith("  [FATAL]  [System.InvalidOperationException]", lines[1]);
            Assert.Equal(error.ToString(), lines[2]);
            Assert.EndsWith("  [WARNING]  Read failed - [System.InvalidOperationException]", lines[4]);
        }

        [Fact]
        public void DumpOverwritesItsFileInTheLogFolder()
        {
            // The second call must replace the first content, not append to it.
            Logger.Dump("dump.txt", "first");
            Logger.Dump("dump.txt", "second");

            Assert.Equal("second", File.ReadAllText(Path.Combine(Module.LogFolder, "dump.txt")));
        }
    }
}
