using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Obdalia.ArchiveTester.Core;
using Obdalia.ArchiveTester.Core.Output;
using Xunit;

namespace ArchiveTester.Core.Tests {
    /// <summary>
    /// A temporary folder of one test: In holds the files it makes, Out the tester's logs.
    /// </summary>
    internal sealed class Folder : IDisposable {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "archivetester-" + Guid.NewGuid().ToString("N"));
        public string In => Path.Combine(Root, "in");
        public string Out => Path.Combine(Root, "out");

        public Folder() {
            Directory.CreateDirectory(In);
        }

        public string Write(string RelativePath, string Text) {
            string path = Path.Combine(In, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Text);
            return path;
        }

        /// <summary>
        /// An archive made by 7z (the type follows the extension) holding some compressible text.
        /// </summary>
        public string Archive(string RelativePath) {
            string path = Path.Combine(In, RelativePath);
            string content = Path.Combine(Root, "content.txt");
            File.WriteAllText(content, string.Join("\n", Enumerable.Range(0, 3000)));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Tool("/usr/bin/7z", "a \"" + path + "\" \"" + content + "\"");
            return path;
        }

        /// <summary>
        /// A FLAC file encoded from a second of raw 16 bit samples.
        /// </summary>
        public string Flac(string RelativePath) {
            string path = Path.Combine(In, RelativePath);
            string raw = Path.Combine(Root, "samples.raw");
            File.WriteAllBytes(raw, Enumerable.Range(0, 16000).Select(i => (byte)(i * i % 251)).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Tool("/usr/bin/flac", "--silent --force-raw-format --endian=little --sign=signed --channels=1 --bps=16 --sample-rate=8000 -o \"" + path + "\" \"" + raw + "\"");
            return path;
        }

        /// <summary>
        /// A RAR 4 archive holding one stored file: marker block, archive header, file header with
        /// the data, end block; each header's CRC is the low 16 bits of the CRC32 of what follows it.
        /// </summary>
        public string Rar(string RelativePath, bool Damaged = false) {
            byte[] data = Encoding.ASCII.GetBytes(string.Join("\n", Enumerable.Range(0, 200)));
            byte[] name = Encoding.ASCII.GetBytes("content.txt");
            var file = new List<byte> { 0x74, 0x00, 0x80 };
            file.AddRange(BitConverter.GetBytes((ushort)(32 + name.Length)));
            file.AddRange(BitConverter.GetBytes(data.Length));
            file.AddRange(BitConverter.GetBytes(data.Length));
            file.Add(0);
            file.AddRange(BitConverter.GetBytes(Crc32(data)));
            file.AddRange(new byte[] { 0x00, 0x00, 0x21, 0x5a, 20, 0x30 });
            file.AddRange(BitConverter.GetBytes((ushort)name.Length));
            file.AddRange(BitConverter.GetBytes(0x20));
            file.AddRange(name);
            var rar = new List<byte> { 0x52, 0x61, 0x72, 0x21, 0x1a, 0x07, 0x00 };
            foreach (var header in new[] { new List<byte> { 0x73, 0, 0, 13, 0, 0, 0, 0, 0, 0, 0 }, file }) {
                rar.AddRange(BitConverter.GetBytes((ushort)Crc32(header.ToArray())));
                rar.AddRange(header);
            }
            if (Damaged)
                data[100] ^= 0x55;
            rar.AddRange(data);
            rar.AddRange(new byte[] { 0xc4, 0x3d, 0x7b, 0x00, 0x40, 0x07, 0x00 });
            string path = Path.Combine(In, RelativePath);
            File.WriteAllBytes(path, rar.ToArray());
            return path;
        }

        /// <summary>
        /// A copy of a file with bytes changed in its middle.
        /// </summary>
        public string Damaged(string Source, string RelativePath) {
            byte[] bytes = File.ReadAllBytes(Source);
            for (int i = bytes.Length / 2; i < bytes.Length / 2 + 8; i++)
                bytes[i] ^= 0x5a;
            string path = Path.Combine(In, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// An executable script that stands for 7z: it sleeps 5 s on a file whose name holds
        /// "slowfile", then hands every file to the real 7z.
        /// </summary>
        public string SlowSevenZip() => Script("slow7z", "case \"$*\" in *slowfile*) sleep 5;; esac\nexec /usr/bin/7z \"$@\"\n");

        /// <summary>
        /// An archive made by 7z (the type follows the extension) holding 3000 small files.
        /// </summary>
        public string ManyFilesArchive(string RelativePath) {
            string content = Path.Combine(Root, "many");
            Directory.CreateDirectory(content);
            for (int i = 0; i < 3000; i++)
                File.WriteAllText(Path.Combine(content, "file_with_a_rather_long_name_number_" + i + ".txt"), i.ToString());
            string path = Path.Combine(In, RelativePath);
            Tool("/usr/bin/7z", "a \"" + path + "\" \"" + content + "\"");
            return path;
        }

        /// <summary>
        /// An executable script that stands for a 7z that names every file it tests on standard
        /// output: it hands every file to the real 7z with -bb1.
        /// </summary>
        public string ListingSevenZip() => Script("listing7z", "exec /usr/bin/7z \"$@\" -bb1\n");

        private string Script(string Name, string Text) {
            string path = Path.Combine(Root, Name);
            File.WriteAllText(path, "#!/bin/sh\n" + Text);
            Tool("/bin/chmod", "+x \"" + path + "\"");
            return path;
        }

        /// <summary>
        /// Path of a log below the output folder; a tested file's log is named after its full path.
        /// </summary>
        public string Log(string Folder, string TestedFile) => Path.Combine(Out, Folder, TestedFile.Replace("/", "-") + ".log");

        private static uint Crc32(byte[] Bytes) {
            uint crc = 0xffffffff;
            foreach (byte b in Bytes) {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
            }
            return ~crc;
        }

        private static void Tool(string FileName, string Arguments) {
            var startInfo = new ProcessStartInfo(FileName, Arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo)) {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose() {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// One ArchiveTester as a caller uses it: every event recorded, LaunchTests called and
    /// ProcessEnded awaited.
    /// </summary>
    internal sealed class Run {
        public readonly Obdalia.ArchiveTester.Core.ArchiveTester Tester;
        public readonly List<string> Testable = new List<string>(), NonTestable = new List<string>(), Treated = new List<string>(), CouldNotWrite = new List<string>();
        public readonly List<ulong> SkippedDueToTimeoutCounts = new List<ulong>(), SkippedOnRequestCounts = new List<ulong>();
        public int ProcessEndedCount;
        private readonly ManualResetEvent ended = new ManualResetEvent(false);

        public Run(string Out, string[] Paths, uint Threads = 2, string SevenZip = "/usr/bin/7z", string Flac = "/usr/bin/flac", byte LogSubfolderMode = LogSubfolderModes.DoNot_create_or_use_folder, string TimestampFormat = null, bool Utc = false, string CustomFolder = null, bool SkipAlreadyDone = false, bool WriteOkResults = true, TimeSpan? Timeout = null, string[] FoldersToBeExcluded = null, string[] FilesToBeExcluded = null, string[] FoldersToSkip = null, bool TryTestingExe = false, bool Debug = false) {
            Tester = new Obdalia.ArchiveTester.Core.ArchiveTester(new Configuration(Paths, FoldersToBeExcluded ?? new string[0], FilesToBeExcluded ?? new string[0], Out, Flac, Threads, "/usr/bin/unrar", SevenZip, LogSubfolderMode, TimestampFormat, Utc, CustomFolder, SkipAlreadyDone, WriteOkResults, Timeout, FoldersToSkip ?? new string[0], TryTestingExe, Debug));
            Tester.TestableFileDiscovered += File => Add(Testable, File.FullName);
            Tester.NonTestableFileDiscovered += File => Add(NonTestable, File.FullName);
            Tester.FileTreated += File => Add(Treated, File.FullName);
            Tester.CouldNotWrite += (LogType, Path, Content, Item, Exception) => Add(CouldNotWrite, Path);
            Tester.FileTestingSkippedDueToTimeout += (File, Count) => Add(SkippedDueToTimeoutCounts, Count);
            Tester.FileTestingSkippedOnRequest += (File, Count) => Add(SkippedOnRequestCounts, Count);
            Tester.ProcessEnded += () => { Interlocked.Increment(ref ProcessEndedCount); ended.Set(); };
        }

        /// <summary>
        /// Runs the tests; Meanwhile, if given, runs on another thread once LaunchTests is called.
        /// Then waits a little more, so a second ProcessEnded would be counted.
        /// </summary>
        public Run Launch(Action<Obdalia.ArchiveTester.Core.ArchiveTester> Meanwhile = null) {
            if (Meanwhile != null)
                new Thread(() => Meanwhile(Tester)) { IsBackground = true }.Start();
            Tester.LaunchTests();
            Assert.True(ended.WaitOne(TimeSpan.FromSeconds(60)), "ProcessEnded was not raised");
            Thread.Sleep(300);
            Assert.Equal(1, ProcessEndedCount);
            Assert.Empty(CouldNotWrite);
            return this;
        }

        private static void Add<T>(List<T> List, T Item) {
            lock (List)
                List.Add(Item);
        }
    }
}
