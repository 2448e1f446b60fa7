/*
 * Finds archive files under the configured paths, sorts them into testable and non-testable by
 * extension, then tests each testable file on its own background thread and tallies the results.
 * LaunchTests does all discovery on the calling thread. It then hands files out one at a time,
 * keeping at most MaximumThreadCount testers registered in a ThreadedTesterManager, and each
 * tester thread reports back through FinishTestCallback. The run ends through FireProcessEnded,
 * which acts once per LaunchTests whether discovery, Stop, the end of the hand-out loop or the
 * last tester reaches it. Registrations and result counts change under jobLock, and count setters
 * raise their events synchronously on whichever thread changed them. Handlers for the forwarded
 * channel events must be attached before LaunchTests, which copies them into a new EventChannel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Obdalia.ArchiveTester.Core.Extensions;
using Obdalia.ArchiveTester.Core.Models;
using Obdalia.ArchiveTester.Core.Output;
using Obdalia.ArchiveTester.Core.Output.Logging;
using Obdalia.ArchiveTester.Core.Testers;

namespace Obdalia.ArchiveTester.Core {
    public class ArchiveTester {
        #region Fields
        /// <summary>
        /// Created anew by each hand-out phase and null until the first one, so Skip and Stop reach
        /// no testers while it is null.
        /// </summary>
        private ThreadedTesterManager threadedTesterManager;
        /// <summary>
        /// Set only by Stop and read without a lock by the discovery and hand-out loops. Nothing in
        /// this class clears it, so after a Stop each later LaunchTests raises ProcessStarted and
        /// then ProcessEnded at once.
        /// </summary>
        private bool Stopping = false;
        /// <summary>
        /// Filled during discovery in path order and read by index in the hand-out loop;
        /// FireProcessEnded clears it, possibly from another thread.
        /// </summary>
        private readonly List<FileInfo> discoveredTestableFiles = new List<FileInfo>();
        private readonly List<FileInfo> discoveredNonTestableFiles = new List<FileInfo>();
        /// <summary>
        /// Files already classified in this run, so a file reached twice is counted once, for
        /// example one named in PathsToBeTested and also found under a tested folder.
        /// </summary>
        private readonly FileInfosFullnameLengthDictionnary alreadyScannedFilesFullNames = new FileInfosFullnameLengthDictionnary();
        /// <summary>
        /// Folders already walked in this run, so a folder that lies inside another tested path is
        /// not scanned twice.
        /// </summary>
        private readonly DirectoryInfosFullnameLengthDictionnary alreadyScannedDirectoryFullNames = new DirectoryInfosFullnameLengthDictionnary();
        private readonly Configuration configuration;
        private OutputService outputService;
        private EventChannel eventChannel;
        /// <summary>
        /// Taken by the tester threads and the hand-out loop, so registrations, counts and the end
        /// of the run are seen by one thread at a time.
        /// </summary>
        private readonly object jobLock = new object();
        /// <summary>
        /// True while LaunchTests is still handing out files; it keeps a tester that finishes early
        /// from ending the run while files remain.
        /// </summary>
        private bool handingOutFiles;
        /// <summary>
        /// Guard that lets FireProcessEnded act only once; it is reset at the start of each
        /// LaunchTests.
        /// </summary>
        private bool processEndedFired;
        #endregion

        #region Properties
        /// <summary>
        /// Incremented under jobLock in FinishTestCallback and passed to the timeout event;
        /// LaunchTests does not reset it.
        /// </summary>
        public ulong FileTestsSkippedDueToTimeoutCount { get; private set; }
        public ulong FileTestsSkippedOnRequestCount { get; private set; }
        /// <summary>
        /// Equals the timeout count alone; skips on request are kept in
        /// FileTestsSkippedOnRequestCount and are not added here.
        /// </summary>
        public ulong FileTestsSkipped => FileTestsSkippedDueToTimeoutCount;

        /// <summary>
        /// Every assignment raises TestableFileCountChanged, even when the value is unchanged. Like
        /// the other counters below, LaunchTests does not reset it, so counts add up across runs on
        /// the same instance.
        /// </summary>
        public ulong TestableFileCount {
            get => _TestableFileCount;
            set {
                _TestableFileCount = value;
                FireTestableFileCountChanged();
            }
        }

        public ulong NonTestableFileCount {
            get => _NonTestableFileCount;
            set {
                _NonTestableFileCount = value;
                FireNonTestableFileCountChanged();
            }
        }

        /// <summary>
        /// Raised from FinishTestCallback for passed, failed, not-tested and tester-not-found
        /// results but not for either kind of skip, so after a run with skips it stays below
        /// TestableFileCount.
        /// </summary>
        public ulong ProcessedFileCount {
            get => _ProcessedFileCount;
            set {
                _ProcessedFileCount = value;
                FireProcessedFileCountChanged();
            }
        }

        public ulong PassedTestCount {
            get => _PassedTestCount;
            set {
                _PassedTestCount = value;
                FirePassedTestCountChanged();
            }
        }

        public ulong NonTestedFileCount {
            get => _NonTestedFileCount;
            set {
                _NonTestedFileCount = value;
                FireNonTestedFileCountChanged();
            }
        }

        public ulong FailedTestCount {
            get => _FailedTestCount;
            set {
                _FailedTestCount = value;
                FireFailedTestCountChanged();
            }
        }
        #endregion

        #region Attributes
        private ulong _TestableFileCount;
        private ulong _NonTestableFileCount;
        private ulong _ProcessedFileCount;
        private ulong _PassedTestCount;
        private ulong _NonTestedFileCount;
        private ulong _FailedTestCount;
        #endregion

        #region Events
        #region TestableFileCountChanged
        public delegate void TestableFileCountChangedEventHandler(ulong TestableFileCount);
        public event TestableFileCountChangedEventHandler TestableFileCountChanged;
        /// <summary>
        /// Runs handlers synchronously on the thread that set the count, which here is the
        /// LaunchTests thread during discovery.
        /// </summary>
        private void FireTestableFileCountChanged() {
            if (TestableFileCountChanged != null)
                TestableFileCountChanged(TestableFileCount);
        }
        #endregion

        #region NonTestableFileCountChanged
        public delegate void NonTestableFileCountChangedEventHandler(ulong NonTestableFileCount);
        public event NonTestableFileCountChangedEventHandler NonTestableFileCountChanged;
        private void FireNonTestableFileCountChanged() {
            if (NonTestableFileCountChanged != null)
                NonTestableFileCountChanged(NonTestableFileCount);
        }
        #endregion

        #region ProcessedFileCountChanged
        public delegate void ProcessedFileCountChangedEventHandler(ulong ProcessedFileCount);
        public event ProcessedFileCountChangedEventHandler ProcessedFileCountChanged;
        /// <summary>
        /// Handlers run on a tester thread while it holds jobLock, so a slow handler delays other
        /// testers' results and the hand-out of new files.
        /// </summary>
        private void FireProcessedFileCountChanged() {
            if (ProcessedFileCountChanged != null)
                ProcessedFileCountChanged(ProcessedFileCount);
        }
        #endregion

        #region PassedTestCountChanged
        public delegate void PassedTestCountChangedEventHandler(ulong PassedTestCount);
        public event PassedTestCountChangedEventHandler PassedTestCountChanged;
        private void FirePassedTestCountChanged() {
            if (PassedTestCountChanged != null)
                PassedTestCountChanged(PassedTestCount);
        }
        #endregion

        #region NonTestedFileCountChanged
        public delegate void NonTestedFileCountChangedEventHandler(ulong NonTestedFileCount);
        public event NonTestedFileCountChangedEventHandler NonTestedFileCountChanged;
        private void FireNonTestedFileCountChanged() {
            if (NonTestedFileCountChanged != null)
                NonTestedFileCountChanged(NonTestedFileCount);
        }
        #endregion

        #region FailedTestCountChanged
        public delegate void FailedTestCountChangedEventHandler(ulong FailedTestCount);
        public event FailedTestCountChangedEventHandler FailedTestCountChanged;
        private void FireFailedTestCountChanged() {
            if (FailedTestCountChanged != null)
                FailedTestCountChanged(FailedTestCount);
        }
        #endregion

        #region ProcessStarted
        public delegate void ProcessStartedEventHandler();
        public event ProcessStartedEventHandler ProcessStarted;
        private void FireProcessStarted() {
            if (ProcessStarted != null)
                ProcessStarted();
        }
        #endregion

        #region TestingSubprocessStarted
        public delegate void TestingSubprocessStartedEventHandler();
        public event TestingSubprocessStartedEventHandler TestingSubprocessStarted;
        /// <summary>
        /// Raised after discovery has finished and before the first file is handed out.
        /// </summary>
        private void FireTestingSubprocessStarted() {
            if (TestingSubprocessStarted != null)
                TestingSubprocessStarted();
        }
        #endregion

        #region ProcessEnded
        /// <summary>
        /// Read once from configuration.GenerateDebugForms in the constructor; it gates every
        /// debug-log write and the disposal of the debug log writer.
        /// </summary>
        private bool generateDebugLogs;
        public delegate void ProcessEndedEventHandler();
        public event ProcessEndedEventHandler ProcessEnded;
        /// <summary>
        /// Clears the discovery state before raising ProcessEnded, so a later LaunchTests call
        /// starts from empty lists. This can run on a tester thread when the last test finishes.
        /// Only its first call in a LaunchTests does anything, whichever of discovery, Stop, the
        /// hand-out loop or the last tester makes it.
        /// </summary>
        private void FireProcessEnded() {
            lock (jobLock) {
                if (processEndedFired)
                    return;
                processEndedFired = true;
            }
            // These clears run outside jobLock, which is why the hand-out loop rechecks the list
            // length after waiting.
            discoveredTestableFiles.Clear();
            discoveredNonTestableFiles.Clear();
            alreadyScannedDirectoryFullNames.Clear();
            alreadyScannedFilesFullNames.Clear();
            if (generateDebugLogs)
                outputService.DisposedebugLogWriterIfUsed();
            if (ProcessEnded != null)
                ProcessEnded();
        }
        #endregion

        #region TestableFileDiscovered
        public delegate void TestableFileDiscoveredEventHandler(FileInfo testableFile);
        public event TestableFileDiscoveredEventHandler TestableFileDiscovered;
        private void FireTestableFileDiscovered(FileInfo testableFile) {
            if (TestableFileDiscovered != null)
                TestableFileDiscovered(testableFile);
        }
        #endregion

        #region NonTestableFileDiscovered
        public delegate void NonTestableFileDiscoveredEventHandler(FileInfo nonTestableFile);
        public event NonTestableFileDiscoveredEventHandler NonTestableFileDiscovered;
        private void FireNonTestableFileDiscovered(FileInfo nonTestableFile) {
            if (NonTestableFileDiscovered != null)
                NonTestableFileDiscovered(nonTestableFile);
        }
        #endregion

        #region FileTreated
        public delegate void FileTreatedEventHandler(FileInfo file);
        public event FileTreatedEventHandler FileTreated;
        private void FireFileTreated(FileInfo file) {
            if (FileTreated != null)
                FileTreated(file);
        }
        #endregion

        #region ProcessingFile
        public delegate void ProcessingFileEventHandler(FileInfo fileInfo);
        public event ProcessingFileEventHandler ProcessingFile;
        private void FireProcessingFile(FileInfo fileInfo) {
            if (ProcessingFile != null)
                ProcessingFile(fileInfo);
        }
        #endregion

        #region CouldNotWrite
        /// <summary>
        /// The six channel events below are not raised by this class directly; initEventChannel
        /// attaches their current handlers to each run's EventChannel.
        /// </summary>
        public event Events.CouldNotWriteEventHandler CouldNotWrite;
        #endregion

        #region ExceptionLogged
        public event Events.ExceptionLoggedEventHandler ExceptionLogged;
        #endregion

        #region ThrowException
        public event Events.ThrowExceptionEventHandler ThrowException;
        #endregion

        #region FileTestingSkippedDueToTimeout
        public event Events.FileTestingSkippedDueToTimeoutEventHandler FileTestingSkippedDueToTimeout;
        #endregion

        #region FileTestingSkippedOnRequest
        public event Events.FileTestingSkippedOnRequestEventHandler FileTestingSkippedOnRequest;
        #endregion

        #region RunningTestersCountChanged
        public event Events.RunningTestersCountChangedEventHandler RunningTestersCountChanged;
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Only the debug-log switch is copied here; every other setting is read from configuration
        /// at the point a run uses it.
        /// </summary>
        public ArchiveTester(Configuration Configuration) {
            configuration = Configuration;
            generateDebugLogs = configuration.GenerateDebugForms;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies the handlers attached at this moment; delegates are immutable, so handlers added
        /// to this class's events after LaunchTests starts do not reach the current run.
        /// </summary>
        private EventChannel initEventChannel() {
            var r = new EventChannel();
            if (CouldNotWrite != null)
                r.CouldNotWrite += CouldNotWrite;
            if (ExceptionLogged != null)
                r.ExceptionLogged += ExceptionLogged;
            if (ThrowException != null)
                r.ThrowException += ThrowException;
            if (FileTestingSkippedDueToTimeout != null)
                r.FileTestingSkippedDueToTimeout += FileTestingSkippedDueToTimeout;
            if (FileTestingSkippedOnRequest != null)
                r.FileTestingSkippedOnRequest += FileTestingSkippedOnRequest;
            if (RunningTestersCountChanged != null)
                r.RunningTestersCountChanged += RunningTestersCountChanged;
            return r;
        }
        /// <summary>
        /// Holds jobLock so the call cannot overlap a tester being added in the hand-out loop or
        /// removed in FinishTestCallback. Before the first hand-out the manager is null and nothing
        /// happens.
        /// </summary>
        public void Skip() {
            lock (jobLock)
                threadedTesterManager?.Skip();
        }

        /// <summary>
        /// If Stop is called during discovery, the manager is still null, so the discovery loop
        /// sees Stopping and ends the run itself. Once testers exist, the manager receives
        /// FireProcessEnded as a callback, and its once-only guard makes a second ending by the
        /// last tester harmless.
        /// </summary>
        public void Stop() {
            if (Stopping) //avoid launching several threads
                return;
            Stopping = true;
            threadedTesterManager?.Stop(() => FireProcessEnded());
        }

        public void LaunchTests() {
            // Reset before anything can end the run, so that the first FireProcessEnded of this
            // run acts.
            processEndedFired = false;
            // A new channel and output service are built for each run, both before ProcessStarted,
            // so every later step can log.
            eventChannel = initEventChannel();
            outputService = new OutputService(eventChannel, configuration);
            try {
                FireProcessStarted();
                // A Stop made before LaunchTests ends the run right after ProcessStarted, without
                // discovery.
                if (Stopping) {
                    FireProcessEnded();
                    return;
                }
                discoveredTestableFiles.Clear();
                discoveredNonTestableFiles.Clear();
                alreadyScannedDirectoryFullNames.Clear();
                alreadyScannedFilesFullNames.Clear();
                var TesterManager = new TesterManager(configuration, outputService, eventChannel);
                // Array of archive types that discoverFile accepts as testable; a file whose type
                // is not in it is counted as non-testable.
                var TestableTypes = TesterManager.getTestableTypes();
                for (int i = 0, t = configuration.PathsToBeTested.Length; i < t; i++) {
                    if (Stopping) {
                        FireProcessEnded();
                        return;
                    }
                    string PathToBeTested = configuration.PathsToBeTested[i];
                    // A path that is neither an existing folder nor an existing file is passed
                    // over without a log entry.
                    if (Directory.Exists(PathToBeTested))
                        discoverFiles(new DirectoryInfo(PathToBeTested), TestableTypes);
                    else if (File.Exists(PathToBeTested))
                        discoverFile(new FileInfo(PathToBeTested), TestableTypes);
                }
                // The dedup sets are read only during discovery, so they are emptied before
                // testing begins.
                alreadyScannedDirectoryFullNames.Clear();
                alreadyScannedFilesFullNames.Clear();
                if (Stopping) {
                    FireProcessEnded();
                    return;
                }
                FireTestingSubprocessStarted();
                threadedTesterManager = new ThreadedTesterManager(eventChannel);
                // Set before the first thread starts, so a file that finishes before the loop ends
                // cannot see zero registered testers and end the run early.
                handingOutFiles = true;
                for (int i = 0, t = discoveredTestableFiles.Count; i < t && !Stopping; i++) {
                    // Polls every 10 ms until a registered tester finishes. With
                    // MaximumThreadCount 4 and four testers running, the fifth file waits until
                    // FinishTestCallback removes one. MaximumThreadCount must be at least 1 for
                    // this wait to end, and Stopping is checked only after it.
                    while (threadedTesterManager.Count >= configuration.MaximumThreadCount)
                        Thread.Sleep(10);
                    // Rechecked after the wait because Stop's callback can clear
                    // discoveredTestableFiles from another thread, and reading index i of a
                    // shortened list would throw.
                    if (Stopping || discoveredTestableFiles.Count <= i)
                        break;
                    var FileInfo = discoveredTestableFiles[i];
                    if (Stopping)
                        break;
                    try {
                        FireProcessingFile(FileInfo);
                        ArchiveType.GetArchiveType(FileInfo.Name);
                        var threadedTester = new ThreadedTester();
                        // Registered under jobLock before the thread starts, so the count already
                        // includes this tester and its FinishTestCallback finds it to remove,
                        // however quickly the test ends.
                        lock (jobLock)
                            threadedTesterManager.Add(FileInfo, threadedTester);
                        var threadedTesterTestArguments = new ThreadedTesterTestArguments(TesterManager, FileInfo);
                        // A background thread does not keep the process alive once the foreground
                        // threads have exited.
                        threadedTester.Thread = new Thread(() => threadedTester.Test(threadedTesterTestArguments, FinishTestCallback)) {
                            IsBackground = true
                        };
                        threadedTester.Thread.Start();
                    }
                    catch (Exception ex) {
                        // A failure while starting one file is logged, and the loop goes on with
                        // the next file.
                        outputService.WriteToLog(LogTypes.ExceptionAtTestTime, FileInfo, ex);
                    }
                }
                bool jobDone;
                // Clearing the flag and checking the count under one lock means only one of this
                // thread and the last tester sees the job done. For example, with three files
                // where the last finishes before this point, that tester saw handingOutFiles true
                // and did nothing, and this check finds zero registered and ends the run.
                lock (jobLock) {
                    handingOutFiles = false;
                    jobDone = isJobDone();
                }
                if (jobDone)
                    FireProcessEnded();
            }
            catch (Exception ex) {
                // Any exception from discovery or hand-out ends the run first and is then passed
                // to ThrowException handlers. Folders that fail with the three expected IO errors
                // never reach here.
                FireProcessEnded();
                eventChannel.FireThrowException(ex);
            }
        }

        /// <summary>
        /// Called on each tester thread when its test ends. Under jobLock it removes the tester,
        /// logs the result, raises counts and events by result type, then checks whether the run is
        /// over. ProcessEnded is raised only after the lock is released, and the method always
        /// returns true.
        /// </summary>
        internal bool FinishTestCallback(FileInfo FileInfo, TestResponse TestResponse) {
            var content = String.Empty;
            bool jobDone;
            lock (jobLock) {
                threadedTesterManager.Remove(FileInfo);
                try {
                    switch (TestResponse.Result) {
                        case TestResponse.ResultTypes.Passed:
                            // Passed results are logged only when WriteOkResults is set, but they
                            // are always counted.
                            if (configuration.WriteOkResults)
                                outputService.WriteToLog(LogTypes.Passed, FileInfo, TestResponse.Output);
                            PassedTestCount++;
                            FireFileTreated(FileInfo);
                            ProcessedFileCount++;
                            if (generateDebugLogs)
                                outputService.AddToDebugLog(DebugLogTypes.PassedFiles, FileInfo, "");
                            break;
                        case TestResponse.ResultTypes.Failed:
                            outputService.WriteToLog(LogTypes.Failed, FileInfo, TestResponse.GetErrorLogContent());
                            FailedTestCount++;
                            FireFileTreated(FileInfo);
                            ProcessedFileCount++;
                            if (generateDebugLogs)
                                outputService.AddToDebugLog(DebugLogTypes.FailedFiles, FileInfo, "");
                            break;
                        case TestResponse.ResultTypes.NotTested:
                            // Joins Output and Error with a blank line: Output a and Error b give
                            // a, an empty line, then b. With only one present it is written alone,
                            // and with neither the log gets an empty string.
                            if (TestResponse.Output != null)
                                content += TestResponse.Output;
                            if (TestResponse.Error != null) {
                                if (content != String.Empty)
                                    content += "\r\n\r\n";
                                content += TestResponse.Error;
                            }
                            outputService.WriteToLog(LogTypes.NotTested, FileInfo, content);
                            NonTestedFileCount++;
                            FireFileTreated(FileInfo);
                            ProcessedFileCount++;
                            if (generateDebugLogs)
                                outputService.AddToDebugLog(DebugLogTypes.NotTestedFiles, FileInfo, "");
                            break;
                        // Skips are logged and reported through the channel with the running skip
                        // count, but they add to none of the processed or result counts.
                        case TestResponse.ResultTypes.SkippedDueToTimeout:
                            outputService.WriteToLog(LogTypes.SkippedDueToTimeout, FileInfo, TestResponse.Output);
                            eventChannel.FireFileTestingSkippedDueToTimeout(FileInfo, ++FileTestsSkippedDueToTimeoutCount);
                            if (generateDebugLogs)
                                outputService.AddToDebugLog(DebugLogTypes.SkippedDueToTimeoutFiles, FileInfo, "");
                            break;
                        case TestResponse.ResultTypes.SkippedOnRequest:
                            outputService.WriteToLog(LogTypes.SkippedOnRequest, FileInfo, TestResponse.Output);
                            eventChannel.FireFileTestingSkippedOnRequest(FileInfo, ++FileTestsSkippedOnRequestCount);
                            if (generateDebugLogs)
                                outputService.AddToDebugLog(DebugLogTypes.SkippedOnRequestFiles, FileInfo, "");
                            break;
                        // Counted with the not-tested files, with its content built the same way
                        // as for NotTested.
                        case TestResponse.ResultTypes.TesterNotFound:
                            if (TestResponse.Output != null)
                                content += TestResponse.Output;
                            if (TestResponse.Error != null) {
                                if (content != String.Empty)
                                    content += "\r\n\r\n";
                                content += TestResponse.Error;
                            }
                            outputService.WriteToLog(LogTypes.TesterNotFound, FileInfo, content);
                            NonTestedFileCount++;
                            FireFileTreated(FileInfo);
                            ProcessedFileCount++;
                            if (generateDebugLogs)
                                outputService.AddToDebugLog(DebugLogTypes.TesterNotFoundFiles, FileInfo, "");
                            break;
                        // Any other result type is only noted in the debug log, with no count or
                        // event.
                        default:
                            if (generateDebugLogs)
                                outputService.AddToDebugLog(DebugLogTypes.Misc, FileInfo, "");
                            break;
                    }
                }
                catch (Exception ex) {
                    // A failure while logging or counting is itself logged, and the end-of-run
                    // check below still runs, so the run can still finish.
                    outputService.WriteToLog(LogTypes.ExceptionAtTestTime, FileInfo, ex);
                    if (generateDebugLogs)
                        outputService.AddToDebugLog(DebugLogTypes.Misc, FileInfo, ex.Message + " " + ex.StackTrace);
                }
                jobDone = isJobDone();
            }
            // Only the tester that finds the loop finished and no other tester registered ends the
            // run.
            if (jobDone)
                FireProcessEnded();
            return true;
        }

        /// <summary>
        /// Walks one folder depth-first, first the folder's own files and then each subfolder
        /// recursively. A folder is passed over when it matches an exclusion or skip rule or was
        /// already walked in this run.
        /// </summary>
        private void discoverFiles(DirectoryInfo directoryInfo, ArchiveTypes?[] TestableTypes) {
            // Each nested call checks Stopping, so a Stop ends the walk at the next folder; the
            // guard in FireProcessEnded makes the repeated calls from outer levels harmless.
            if (Stopping) {
                FireProcessEnded();
                return;
            }
            string directoryFullNameEndingWithSeparator = directoryInfo.FullName.ForceEnd(Path.DirectorySeparatorChar);
            // Exclusion is a case-insensitive prefix test on the full path, so an entry excludes
            // that folder and every folder below it.
            if (configuration.FoldersToBeExcluded.Any(p => directoryFullNameEndingWithSeparator.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                return;
            // Compared with the folder's own name rather than its path, so it applies at any
            // depth.
            if (configuration.FoldersToSkip.Contains(directoryInfo.Name))
                return;
            if (alreadyScannedDirectoryFullNames.Contains(directoryInfo)) {
                return;
            }
            alreadyScannedDirectoryFullNames.Add(directoryInfo);
            FileInfo[] Files = null;
            try {
                Files = directoryInfo.GetFiles();
            }
            catch (DirectoryNotFoundException ex) {
                // Missing, inaccessible or too-long folders are logged and skipped, and the walk
                // goes on.
                outputService.WriteToLog(LogTypes.ExceptionAtDiscoverTime, directoryInfo, ex);
                return;
            }
            catch (UnauthorizedAccessException ex) {
                outputService.WriteToLog(LogTypes.ExceptionAtDiscoverTime, directoryInfo, ex);
                return;
            }
            catch (PathTooLongException ex) {
                outputService.WriteToLog(LogTypes.ExceptionAtDiscoverTime, directoryInfo, ex);
                return;
            }
            catch (System.Exception ex) {
                // Any other error is logged and rethrown, which ends the whole run through the
                // catch in LaunchTests.
                outputService.WriteToLog(LogTypes.ExceptionAtDiscoverTime, directoryInfo, ex);
                throw ex;
            }
            string[] filesToBeExcluded = configuration.FilesToBeExcluded;
            for (int i = 0, t = Files.Length; i < t; i++) {
                var file = Files[i];
                // Files are excluded only by an exact full-path match, ignoring case.
                if (!filesToBeExcluded.Contains(file.FullName, StringComparer.OrdinalIgnoreCase))
                    discoverFile(file, TestableTypes);
            }
            // This call is outside the try, so an error while listing subfolders propagates to
            // LaunchTests and ends the run.
            var Folders = directoryInfo.GetDirectories();
            for (int i = 0, t = Folders.Length; i < t; i++) {
                var folder = Folders[i];
                discoverFiles(folder, TestableTypes);
            }
        }

        /// <summary>
        /// Classifies one file once per run. A file is testable when it is not ignored, has a
        /// recognised extension and maps to one of TestableTypes; everything else, ignored files
        /// included, is counted, logged and raised as non-testable.
        /// </summary>
        private void discoverFile(FileInfo fileInfo, ArchiveTypes?[] TestableTypes) {
            FileExtensions? FileExtension = Models.FileExtension.GetFileExtension(fileInfo.Name);
            if (alreadyScannedFilesFullNames.Contains(fileInfo)) {
                return;
            }
            bool ignore = false;
            // Executables are ignored unless TryTestingExe is set. For rar, zZeroOne and rZeroOne
            // files, only first volumes of multivolume sets stay eligible.
            if (!configuration.TryTestingExe && FileExtension == Models.FileExtensions.exe) {
                ignore = true;
            } else
                if (FileExtension == Models.FileExtensions.rar) {
                if (FileType.IsNonFirstVolumeOfMultivolumeRar(fileInfo.Name))
                    ignore = true;
            }
            else
                if (FileExtension == Models.FileExtensions.zZeroOne || FileExtension == Models.FileExtensions.rZeroOne)
                ignore = FileType.IsNonFirstVolumeOfMultivolumeLetterNumber(fileInfo.FullName);
            if (!ignore && FileExtension.HasValue && TestableTypes.Contains(ArchiveType.GetArchiveType(FileExtension))) {
                discoveredTestableFiles.Add(fileInfo);
                FireTestableFileDiscovered(fileInfo);
                TestableFileCount++;
                if (generateDebugLogs)
                    outputService.AddToDebugLog(DebugLogTypes.DiscoveredTestableFiles, fileInfo, "");
            }
            else {
                FireNonTestableFileDiscovered(fileInfo);
                discoveredNonTestableFiles.Add(fileInfo);
                NonTestableFileCount++;
                // Each non-testable file gets a log entry with its full path, while testable files
                // are written only to the debug log.
                outputService.WriteToLog(LogTypes.NonTestable, fileInfo, fileInfo.FullName);
                if (generateDebugLogs)
                    outputService.AddToDebugLog(DebugLogTypes.DiscoveredNonTestableFiles, fileInfo, "");
            }
            // Added after classification, whichever branch ran.
            alreadyScannedFilesFullNames.Add(fileInfo);
        }

        /// <summary>
        /// True once the hand-out loop has finished and no tester is registered.
        /// </summary>
        private bool isJobDone() => !handingOutFiles && threadedTesterManager.Count == 0;
        #endregion
    }
}
