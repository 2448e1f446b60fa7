/*
 * Checks each tool tester against real files. 7z is run on good and damaged zip and 7z archives,
 * and on an archive whose test listing is longer than a pipe holds. unrar is run on handmade RAR
 * files, where an exe that is no RAR falls back to 7z, and flac on good and damaged files. Results
 * are checked by their counters and by the logs in the Passed and Failed folders that Folder.Log
 * names.
 */
using System;
using System.IO;
using Xunit;

namespace ArchiveTester.Core.Tests {
    public class TesterTests {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SevenZipPassesGoodArchivesAndFailsADamagedOne(bool WriteOkResults) {
            using (var folder = new Folder()) {
                string zip = folder.Archive("good.zip");
                string sevenZ = folder.Archive("good.7z");
                string damaged = folder.Damaged(zip, "damaged.zip");

                var run = new Run(folder.Out, new[] { folder.In }, WriteOkResults: WriteOkResults).Launch();

                Assert.Equal(2UL, run.Tester.PassedTestCount);
                Assert.Equal(1UL, run.Tester.FailedTestCount);
                Assert.Equal(WriteOkResults, File.Exists(folder.Log("Passed", zip)));
                Assert.Equal(WriteOkResults, File.Exists(folder.Log("Passed", sevenZ)));
                string log = File.ReadAllText(folder.Log("Failed", damaged));
                // The failed log is expected to start with ERROR and to keep 7z's own output
                // naming the tested archive.
                Assert.StartsWith("ERROR", log);
                Assert.Contains("Testing archive: " + damaged, log);
            }
        }

        [Fact]
        public void SevenZipPassesAnArchiveWhoseTestListsMoreThanAPipeHolds() {
            using (var folder = new Folder()) {
                // 3000 entries listed one by one through -bb1 make far more output than 64 KiB.
                // The 20 s timeout makes a hang on unread output end as a timeout instead of a
                // stuck run.
                string archive = folder.ManyFilesArchive("many.7z");

                var run = new Run(folder.Out, new[] { archive }, SevenZip: folder.ListingSevenZip(), Timeout: TimeSpan.FromSeconds(20)).Launch();

                Assert.Equal(1UL, run.Tester.PassedTestCount);
                // A log above 65536 bytes shows the whole listing was kept.
                Assert.True(new FileInfo(folder.Log("Passed", archive)).Length > 65536);
            }
        }

        [Fact]
        public void UnrarPassesAGoodRarFailsADamagedOneAndHandsAnExeThatIsNoRarTo7z() {
            using (var folder = new Folder()) {
                string good = folder.Rar("good.rar");
                string damaged = folder.Rar("damaged.rar", Damaged: true);
                // TryTestingExe makes this text file testable; the test expects 7z to fail it with
                // its "Cannot open the file as" message.
                string exe = folder.Write("setup.exe", "no archive at all");

                var run = new Run(folder.Out, new[] { folder.In }, TryTestingExe: true).Launch();

                Assert.Equal(1UL, run.Tester.PassedTestCount);
                // The damaged RAR and the exe are the two failures, and all three files are
                // treated.
                Assert.Equal(2UL, run.Tester.FailedTestCount);
                Assert.Equal(3, run.Treated.Count);
                Assert.Contains("All OK", File.ReadAllText(folder.Log("Passed", good)));
                Assert.True(File.Exists(folder.Log("Failed", damaged)));
                Assert.Contains("Cannot open the file as", File.ReadAllText(folder.Log("Failed", exe)));
            }
        }

        [Fact]
        public void FlacPassesGoodFilesAndFailsDamagedOnesWhateverTheirNames() {
            using (var folder = new Folder()) {
                string good = folder.Flac("good.flac");
                string damaged = folder.Damaged(good, "damaged.flac");
                // Two files named Error.flac, in separate folders since they share a name, show
                // that the result follows the content even when the name holds "Error".
                string goodError = folder.Flac("one/Error.flac");
                string damagedError = folder.Damaged(good, "two/Error.flac");

                var run = new Run(folder.Out, new[] { folder.In }).Launch();

                Assert.Equal(2UL, run.Tester.PassedTestCount);
                Assert.True(File.Exists(folder.Log("Passed", good)));
                Assert.True(File.Exists(folder.Log("Passed", goodError)));
                Assert.True(File.Exists(folder.Log("Failed", damaged)));
                Assert.True(File.Exists(folder.Log("Failed", damagedError)));
            }
        }
    }
}
