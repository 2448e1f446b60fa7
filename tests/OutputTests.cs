/*
 * Checks what a run writes to the output folder. A file that failed in an earlier run is reported
 * as not tested when SkipAlreadyDone is set. Logs go below a custom or timestamped subfolder when
 * one is asked for. With Debug on, the debug logs list the discovered, passed and failed files
 * once the run has ended.
 */
using System;
using System.IO;
using Obdalia.ArchiveTester.Core.Output;
using Xunit;

namespace ArchiveTester.Core.Tests {
    public class OutputTests {
        [Fact]
        public void SkipAlreadyDoneReportsAFileThatFailedBeforeAsNotTested() {
            using (var folder = new Folder()) {
                string damaged = folder.Damaged(folder.Archive("good.zip"), "damaged.zip");
                // The first run, without SkipAlreadyDone, writes the Failed result that the second
                // run, using the same output folder, is expected to find.
                Assert.Equal(1UL, new Run(folder.Out, new[] { damaged }).Launch().Tester.FailedTestCount);

                var run = new Run(folder.Out, new[] { damaged }, SkipAlreadyDone: true).Launch();

                Assert.Equal(1UL, run.Tester.NonTestedFileCount);
                Assert.Equal(0UL, run.Tester.FailedTestCount);
                Assert.True(File.Exists(folder.Log("Not_tested", damaged)));
            }
        }

        [Fact]
        public void LogSubfolderModesPutTheLogsBelowACustomOrTimestampFolder() {
            using (var folder = new Folder()) {
                string zip = folder.Archive("a.zip");
                // With CreateAndUseNewSubfolderForCurrentExecution and a custom name, result
                // folders such as Passed sit below "custom".
                new Run(folder.Out, new[] { zip }, LogSubfolderMode: LogSubfolderModes.CreateAndUseNewSubfolderForCurrentExecution, CustomFolder: "custom").Launch();
                Assert.True(File.Exists(folder.Log("custom/Passed", zip)));

                // The hour is read before and after the run, so the test still passes when the run
                // crosses an hour boundary; with Utc the folder name is expected to end in Z.
                string before = DateTime.UtcNow.ToString("yyyyMMddHH");
                new Run(folder.Out, new[] { zip }, LogSubfolderMode: LogSubfolderModes.CreateAndUseNewSubfolderForCurrentExecutionWithTimestampName, TimestampFormat: "yyyyMMddHH", Utc: true).Launch();
                string after = DateTime.UtcNow.ToString("yyyyMMddHH");
                Assert.True(File.Exists(folder.Log(before + "Z/Passed", zip)) || File.Exists(folder.Log(after + "Z/Passed", zip)));
            }
        }

        [Fact]
        public void DebugLogsHoldTheDiscoveredPassedAndFailedFilesOnceTheRunHasEnded() {
            using (var folder = new Folder()) {
                string good = folder.Archive("good.zip");
                string damaged = folder.Damaged(good, "damaged.zip");
                string text = folder.Write("notes.txt", "notes");

                new Run(folder.Out, new[] { folder.In }, Debug: true).Launch();

                // Each debug log lies in Debug_logs and is named after a DebugLogTypes value plus
                // "-debug.log".
                Func<string, string> debugLog = Type => File.ReadAllText(Path.Combine(folder.Out, "Debug_logs", Type + "-debug.log"));
                Assert.Contains(good, debugLog("DiscoveredTestableFiles"));
                Assert.Contains(damaged, debugLog("DiscoveredTestableFiles"));
                // Assert.Equal rather than Contains: each of these logs must hold just the one
                // path and nothing else.
                Assert.Equal(text, debugLog("DiscoveredNonTestableFiles"));
                Assert.Equal(good, debugLog("PassedFiles"));
                Assert.Equal(damaged, debugLog("FailedFiles"));
            }
        }
    }
}
