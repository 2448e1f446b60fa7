/*
 * Runs one file's test on a tester thread and reports the result through a callback. Test marks
 * the start, calls doTest and passes the file and its response to the callback. doTest gets a
 * tester from the TesterManager for the file's archive type and extension, runs it and disposes it
 * when done. Skip and Stop are passed on to the tester currently in use.
 */
using System;
using System.IO;
using System.Threading;
using Obdalia.ArchiveTester.Core.Models;

namespace Obdalia.ArchiveTester.Core.Testers {
    sealed class ThreadedTester : IDisposable {
        private ITester tester;
        public Thread Thread { get; set; }
        public bool TestStarted { get; private set; }

        public ThreadedTester() {
        }

        public void Test(ThreadedTesterTestArguments ThreadedTesterTestArguments, Func<FileInfo, TestResponse, bool> FinishTestCallback) {
            TestStarted = true;
            var testResponse = doTest(ThreadedTesterTestArguments, null);
            FinishTestCallback(ThreadedTesterTestArguments.FileInfo, testResponse);
        }

        private TestResponse doTest(ThreadedTesterTestArguments ThreadedTesterTestArguments, ITester forceTester) {
            var FileInfo = ThreadedTesterTestArguments.FileInfo;
            var FileExtension = Models.FileExtension.GetFileExtension(FileInfo.Name);
            var ArchiveTypes = ArchiveType.GetArchiveType(FileExtension);
            using (var _tester = forceTester ?? ThreadedTesterTestArguments.TesterManager.GetTester(ArchiveTypes, FileExtension)) {
                // Kept in a field so Skip and Stop from other threads reach the running tester;
                // before a tester is obtained, both do nothing.
                tester = _tester;
                // A missing tester becomes a TesterNotFound response rather than an error.
                if (_tester == null)
                    return new TestResponse(TestResponse.ResultTypes.TesterNotFound, null, "Tester not found for " + ArchiveTypes.ToString() + ".", null);
                // ReSharper disable once PossibleNullReferenceException
                var testResponse = _tester.Test(FileInfo);
                // An exe that UnrarExeTester could not test is retried once with the 7z exe
                // tester, which then replaces tester for Skip and Stop, and the nested call
                // applies the same checks to that result. Any other CouldNotTestUsingThisTester
                // becomes Failed, keeping the output, error and tester type.
                if (FileExtension == Models.FileExtensions.exe && testResponse.Result == TestResponse.ResultTypes.CouldNotTestUsingThisTester && testResponse.TesterType == typeof(UnrarExeTester))
                    testResponse = doTest(ThreadedTesterTestArguments, ThreadedTesterTestArguments.TesterManager.GetSevenzExeTester());
                else if (testResponse.Result == TestResponse.ResultTypes.CouldNotTestUsingThisTester)
                    testResponse = new TestResponse(TestResponse.ResultTypes.Failed, testResponse.Output, testResponse.Error, testResponse.TesterType);
                return testResponse;
            }
        }

        public void Skip() {
            if (tester != null)
                tester.Skip();
        }

        public void Stop() {
            if (tester != null)
                tester.Stop();
        }

        #region IDisposable Members
        public void Dispose() {
            // ReSharper disable once JoinNullCheckWithUsage
            if (tester != null)
                tester.Dispose();
        }
        #endregion
    }
}
