/*
 * Tests the files found under the command-line paths with ArchiveTester, printing each discovered
 * and each treated file as its events fire, and then the totals. Args[0] is the output folder and
 * the remaining arguments are the paths. Main subscribes to the events first, then calls
 * LaunchTests, then waits on a ManualResetEvent that the ProcessEnded handler sets, so the counts
 * are read only once the run has ended.
 */
using System;
using System.Linq;
using System.Threading;
using Obdalia.ArchiveTester.Core;
using Obdalia.ArchiveTester.Core.Output;

namespace ArchiveTesterExample {
    /// <summary>
    /// Tests the archives found under the given paths with the tools Debian installs in /usr/bin.
    /// Usage: ArchiveTester.Example.exe OUTPUT_FOLDER PATH [PATH...]
    /// </summary>
    internal static class Program {
        private static int Main(string[] Args) {
            // With fewer than two arguments there is no path to test; exit code 2 marks a usage
            // error, while a finished run returns 0 whatever its test results.
            if (Args.Length < 2) {
                Console.Error.WriteLine("Usage: ArchiveTester.Example.exe OUTPUT_FOLDER PATH [PATH...]");
                return 2;
            }
            // The Configuration arguments are positional: no excluded folders or files, two
            // threads, tools in /usr/bin, logs directly in the output folder, passed results
            // written, no timeout and no exe testing.
            var configuration = new Configuration(Args.Skip(1).ToArray(), new string[0], new string[0], Args[0], "/usr/bin/flac", 2, "/usr/bin/unrar", "/usr/bin/7z", LogSubfolderModes.DoNot_create_or_use_folder, null, false, null, false, true, null, new string[0], false, false);
            var archiveTester = new Obdalia.ArchiveTester.Core.ArchiveTester(configuration);
            var ended = new ManualResetEvent(false);
            archiveTester.TestableFileDiscovered += File => Console.WriteLine("Testable:     " + File.FullName);
            archiveTester.NonTestableFileDiscovered += File => Console.WriteLine("Non-testable: " + File.FullName);
            archiveTester.FileTreated += File => Console.WriteLine("Treated:      " + File.FullName);
            archiveTester.ProcessEnded += () => ended.Set();
            archiveTester.LaunchTests();
            // Blocks until ProcessEnded; without this wait the counters could be printed before
            // the run ends.
            ended.WaitOne();
            Console.WriteLine("Testable {0}, non-testable {1}, passed {2}, failed {3}, not tested {4}", archiveTester.TestableFileCount, archiveTester.NonTestableFileCount, archiveTester.PassedTestCount, archiveTester.FailedTestCount, archiveTester.NonTestedFileCount);
            return 0;
        }
    }
}
