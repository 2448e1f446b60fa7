/*
 * Base for testers that check a file by running an external process. It holds the configuration,
 * the output service and, when FileTestingTimeout is set, a one-shot timer whose expiry marks the
 * test as skipped due to timeout and stops it; Skip marks it as skipped on request and stops it
 * the same way. Stop closes the process's output streams, kills the process and aborts the thread
 * reading its response. A subclass's Test must set testerProcess, testerProcessHasStarted and
 * TestResponseThread for Stop to reach them, and must start the timer itself, since nothing here
 * starts it.
 */
using System;
using System.IO;
using System.Threading;
using System.Timers;
using Obdalia.ArchiveTester.Core.Extensions;
using Obdalia.ArchiveTester.Core.Output;
using Timer = System.Timers.Timer;

namespace Obdalia.ArchiveTester.Core.Testers {
    abstract class AbstractTester : ITester {
        #region Fields
        protected readonly Configuration Configuration;
        private readonly OutputService OutputService;
        /// <summary>
        /// Null when no timeout is configured, so subclasses must check it before use.
        /// </summary>
        protected readonly Timer fileTestingTimeoutTimer;
        private readonly ElapsedEventHandler fileTestingTimeoutTimerElapsedEventHandler;
        protected TesterProcess testerProcess;
        protected bool testerProcessHasStarted;
        protected bool skippingDueToTimeout;
        protected bool skippingOnRequest;
        protected bool stopping;

        protected const string _skippingDueToTimeOutMessage = "Skipped due to timeout.";
        protected const string _skippingOnRequestMessage = "Skipped on request.";
        protected const string _stoppingOnRequestMessage = "Stopped.";
        #endregion

        #region Properties
        /// <summary>
        /// Must be set before avoidFileNameCollisionsWithLogContent is called, since that method
        /// reads this file's name and folder.
        /// </summary>
        protected FileInfo fileBeingTested { get; set; }
        protected Thread TestResponseThread;
        #endregion

        public abstract TestResponse Test(FileInfo FileInfo);

        #region Constructors
        public AbstractTester(Configuration Configuration, OutputService OutputService) {
            this.Configuration = Configuration;
            this.OutputService = OutputService;
            if (Configuration.FileTestingTimeout.HasValue) {
                fileTestingTimeoutTimer = new Timer();
                // The TimeSpan is converted to milliseconds, so a 2-minute timeout gives 120000.
                fileTestingTimeoutTimer.Interval = Configuration.FileTestingTimeout.Value.TotalMilliseconds;
                fileTestingTimeoutTimerElapsedEventHandler = SkipDueToTimeout;
                // Fires once per start instead of repeating.
                fileTestingTimeoutTimer.AutoReset = false;
                fileTestingTimeoutTimer.Elapsed += fileTestingTimeoutTimerElapsedEventHandler;
            }
        }
        #endregion

        #region Methods
        protected bool checkIfResultFileExists(string ResultFileName) {
            // Plain concatenation, so OutputPassed and OutputFailed must already end with a
            // directory separator for the name to land inside them.
            return File.Exists(OutputService.OutputPassed + ResultFileName) || File.Exists(OutputService.OutputFailed + ResultFileName);
        }

        public void Skip() {
            skippingOnRequest = true;
            Stop();
        }

        private void SkipDueToTimeout(object source, ElapsedEventArgs e) {
            skippingDueToTimeout = true;
            Stop();
        }

        /// <summary>
        /// Removes the tested file's name and then its folder path from the log. For a.zip in C:\x,
        /// the line C:\x\a.zip: OK becomes \: OK. With ToLowerInvariant the whole log is
        /// lower-cased first, so matching ignores case.
        /// </summary>
        protected string avoidFileNameCollisionsWithLogContent(string Log, bool ToLowerInvariant) {
            if (ToLowerInvariant)
                return Log.ToLowerInvariant()
                    .Replace(fileBeingTested.Name.ToLowerInvariant(), String.Empty)
                    .Replace(Path.GetDirectoryName(fileBeingTested.FullName.ToLowerInvariant()), String.Empty);
            else
                return Log
                    .Replace(fileBeingTested.Name, String.Empty)
                    .Replace(Path.GetDirectoryName(fileBeingTested.FullName), String.Empty);
        }

        /// <summary>
        /// Keeps only the last cutStartIfLongerThan characters of an overlong log, then splits on
        /// any line ending and drops empty lines. With a limit of 4, the log abc\ndef becomes \ndef
        /// and then the single line def.
        /// </summary>
        protected string[] splitLog(string Log, int cutStartIfLongerThan = Int32.MaxValue) {
            if (Log.Length <= cutStartIfLongerThan)
                return Log.Split(new[] { "\n", "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            else
                return Log.Substring(Log.Length - cutStartIfLongerThan).Split(new[] { "\n", "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Sets stopping before anything else, so even a tester that has not started yet sees the
        /// request; if its process has not started, there is nothing to kill.
        /// </summary>
        public void Stop() {
            stopping = true;
            if (!testerProcessHasStarted)
                return;
            try {
                //May throw an exception if the process has ended.
                if (testerProcess != null) {
                    //avoid "Invalid operation: synchronously reading while asynchronous reading operation happening"
                    if (testerProcess.StandardOutput != null) {
                        testerProcess.StandardOutput.Close();
                    }
                    if (testerProcess.StandardError != null) {
                        testerProcess.StandardError.Close();
                    }
                    testerProcess.Kill();
                }
                if (TestResponseThread != null && TestResponseThread.IsAlive)
                    TestResponseThread.Abort();
            }
            catch (ObjectDisposedException ex) {
                ex.Ignore();
            }
            catch (InvalidOperationException ex) {
                ex.Ignore();
            }
            // Repeated after the try, so the response thread is aborted even when closing the
            // streams or killing the process threw first.
            if (TestResponseThread != null && TestResponseThread.IsAlive)
                TestResponseThread.Abort();
        }
        /// <summary>
        /// Disposes the timer and the process but leaves the response thread alone.
        /// </summary>
        public void Dispose() {
            // ReSharper disable once JoinNullCheckWithUsage
            if (fileTestingTimeoutTimer != null)
                fileTestingTimeoutTimer.Dispose();
            // ReSharper disable once JoinNullCheckWithUsage
            if (testerProcess != null)
                testerProcess.Dispose();
        }
        #endregion
    }
}
