/*
 * Checks how LaunchTests sorts discovered files into testable and non-testable ones, and how
 * exclusions, skipped folder names, a tool marked as unused and a repeated path change what is
 * found. Each test builds files in a temporary Folder, runs one Run to its end, and compares the
 * recorded event paths with the counters and the logs.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ArchiveTester.Core.Tests {
    public class DiscoveryTests {
        [Fact]
        public void LaunchTestsSortsFilesIntoTestableAndNonTestable() {
            using (var folder = new Folder()) {
                string zip = folder.Archive("a.zip");
                string firstVolume = folder.Rar("set.part1.rar");
                // part2 is above 1, so this volume is expected among the non-testable files while
                // part1 stays testable.
                string laterVolume = folder.Rar("set.part2.rar");
                string r00 = folder.Write("x.r00", "volume 0");
                // x.r00 exists beside it, so x.r01 counts as a later volume; y.r01 has no y.r00
                // and is tested on its own.
                string r01 = folder.Write("x.r01", "volume 1");
                string lonelyR01 = folder.Write("y.r01", "volume 1 alone");
                string text = folder.Write("notes.txt", "notes");

                var run = new Run(folder.Out, new[] { folder.In }).Launch();

                Assert.Equal(new[] { zip, firstVolume, r00, lonelyR01 }.OrderBy(p => p), run.Testable.OrderBy(p => p));
                Assert.Equal(new[] { laterVolume, r01, text }.OrderBy(p => p), run.NonTestable.OrderBy(p => p));
                Assert.Equal(4UL, run.Tester.TestableFileCount);
                Assert.Equal(3UL, run.Tester.NonTestableFileCount);
                // Non_testable.log is expected to hold exactly one line per non-testable file.
                Assert.Equal(run.NonTestable.OrderBy(p => p), File.ReadAllLines(Path.Combine(folder.Out, "Non_testable.log")).OrderBy(p => p));
            }
        }

        [Fact]
        public void ExclusionsToolPathsAndRepeatedPathsDecideWhatIsDiscovered() {
            using (var folder = new Folder()) {
                string kept = folder.Archive("keep/a.zip");
                folder.Archive("excluded/b.zip");
                string besideExcluded = folder.Archive("excludedToo/c.zip");
                folder.Archive("sub/skipme/d.zip");
                string excludedFile = folder.Archive("e.zip");
                string flac = folder.Write("f.flac", "its tester is not used");

                // kept is given both directly and inside folder.In yet is expected once. The
                // uppercase "EXCLUDED/" should drop excluded/b.zip but not excludedToo/c.zip.
                // "skipme" drops sub/skipme/d.zip, and a flac path of "Do not test" makes f.flac
                // non-testable.
                var run = new Run(folder.Out, new[] { folder.In, kept }, Flac: "Do not test", FoldersToBeExcluded: new[] { Path.Combine(folder.In, "EXCLUDED") + "/" }, FilesToBeExcluded: new[] { excludedFile }, FoldersToSkip: new[] { "skipme" }).Launch();

                Assert.Equal(new[] { kept, besideExcluded }.OrderBy(p => p), run.Testable.OrderBy(p => p));
                Assert.Equal(new[] { flac }, run.NonTestable);
                Assert.Equal(2UL, run.Tester.TestableFileCount);
                Assert.Equal(2UL, run.Tester.PassedTestCount);
            }
        }
    }
}
