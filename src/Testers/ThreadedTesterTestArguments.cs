/*
 * Carries the tester manager and the file to test into a ThreadedTester thread; both are fixed
 * when the object is built.
 */
using System.IO;

namespace Obdalia.ArchiveTester.Core.Testers {
    sealed class ThreadedTesterTestArguments {
        public TesterManager TesterManager { get; }
        public FileInfo FileInfo { get; }

        public ThreadedTesterTestArguments(TesterManager TesterManager, FileInfo FileInfo) {
            this.TesterManager = TesterManager;
            this.FileInfo = FileInfo;
        }
    }
}
