/*
 * Checks a run as a whole: every file is treated once whatever the thread count, a timeout or a
 * Skip logs the slow file as skipped while the rest is still tested, and Stop ends the run without
 * starting the remaining files. The slow tests use the SlowSevenZip script, which sleeps 5 s on
 * names holding "slowfile". They run one thread with the slow file named first, so it is the test
 * running when the timeout or the call comes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ArchiveTester.Core.Tests {
    public class RunTests {
        [Theory]
        [InlineData(1u)]
        [InlineData(4u)]
        public void EveryFileIsTestedAndTheRunEndsOnceWhateverTheThreadCount(uint Threads) {
            using (var folder = new Folder()) {
                string good = folder.Archive("a.zip");
                folder.Archive("b.7z");
                folder.Archive("c.zip");
                // The damaged copy d.zip is the only file expected to fail; the three archives
                // made by 7z pass.
                folder.Damaged(good, "d.zip");

                var run = new Run(folder.Out, new[] { folder.In }, Threads: Threads).Launch();

                Assert.Equal(3UL, run.Tester.PassedTestCount);
                Assert.Equal(1UL, run.Tester.FailedTestCount);
                Assert.Equal(4UL, run.Tester.ProcessedFileCount);
                // Four distinct treated paths, with ProcessedFileCount at 4, show that no file was
                // treated twice, even with four threads.
                Assert.Equal(4, run.Treated.Distinct().Count());
            }
        }

        [Fact]
        public void ATimedOutTestIsLoggedAsSkippedAndTheRunGoesOn() {
            using (var folder = new Folder()) {
                string slow1 = folder.Archive("slowfile1.zip");
                string slow2 = folder.Archive("slowfile2.zip");
                folder.Archive("a.zip");

                // The 500 ms timeout is far below the 5 s sleep. Counts of 1 then 2 show the event
                // carries the running total of timed-out files, and that the slow files are not
                // tested again when folder.In lists them.
                var run = new Run(folder.Out, new[] { slow1, slow2, folder.In }, Threads: 1, SevenZip: folder.SlowSevenZip(), Timeout: TimeSpan.FromMilliseconds(500)).Launch();

                Assert.Equal(new ulong[] { 1, 2 }, run.SkippedDueToTimeoutCounts);
                Assert.True(File.Exists(folder.Log("Skipped/Timeout", slow1)));
                Assert.True(File.Exists(folder.Log("Skipped/Timeout", slow2)));
                Assert.Equal(1UL, run.Tester.PassedTestCount);
            }
        }

        [Fact]
        public void SkipDoesNothingBeforeLaunchAndSkipsOnlyTheRunningTestDuringIt() {
            using (var folder = new Folder()) {
                string slow = folder.Archive("slowfile.zip");
                folder.Archive("a.zip");
                folder.Archive("b.zip");
                var run = new Run(folder.Out, new[] { slow, folder.In }, Threads: 1, SevenZip: folder.SlowSevenZip());

                // Called before LaunchTests; the single skip counted afterwards shows this call
                // skips nothing.
                run.Tester.Skip();
                // After one second the slow file is still in its 5 s sleep, so Skip hits that test
                // only and a.zip and b.zip still pass.
                run.Launch(Tester => { Thread.Sleep(1000); Tester.Skip(); });

                Assert.Equal(new ulong[] { 1 }, run.SkippedOnRequestCounts);
                Assert.True(File.Exists(folder.Log("Skipped/Requested", slow)));
                Assert.Equal(2UL, run.Tester.PassedTestCount);
            }
        }

        [Fact]
        public void StopEndsTheRunOnceWithoutTestingTheFilesNotStarted() {
            using (var folder = new Folder()) {
                string slow = folder.Archive("slowfile.zip");
                folder.Archive("a.zip");
                folder.Archive("b.zip");

                // Stop comes during the slow file's sleep; Treated stays empty because neither the
                // slow file nor a.zip and b.zip are reported as treated.
                var run = new Run(folder.Out, new[] { slow, folder.In }, Threads: 1, SevenZip: folder.SlowSevenZip()).Launch(Tester => { Thread.Sleep(1000); Tester.Stop(); });

                Assert.Empty(run.Treated);
                Assert.Equal(0UL, run.Tester.PassedTestCount);
            }
        }
    }
}
