/*
 * Base for testers that check a file by running an external program. Test returns at once when a
 * skip or stop has been requested. It also returns early when a result log for the file already
 * exists and the configuration allows already tested files to be skipped. Otherwise it sets up a
 * process with redirected output, stores the process and the file in fields, starts the timeout
 * timer if one exists, and runs the process on a separate thread that Test joins. A derived class
 * supplies checkOutputs, which turns the program's output into a TestResponse; skip or stop flags
 * set during the run override that response.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obdalia.ArchiveTester.Core.Output;

namespace Obdalia.ArchiveTester.Core.Testers
{
    internal abstract class AbstractTesterExec : AbstractTester
    {
        /// <summary>
        /// Format string with a {0} placeholder that receives the quoted file path.
        /// </summary>
        private readonly string commandLineArguments;
        protected readonly string exectableFilePath;

        public AbstractTesterExec(Configuration Configuration, OutputService OutputService, string commandLineArguments, string exectableFilePath)
            : base(Configuration, OutputService)
        {
            this.commandLineArguments = commandLineArguments;
            this.exectableFilePath = exectableFilePath;
        }

        public override TestResponse Test(FileInfo FileInfo)
        {
            if (skippingOnRequest) return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, _skippingOnRequestMessage, String.Empty, GetType());
            if (stopping) return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, _stoppingOnRequestMessage, String.Empty, GetType());

            string outputFileFullName = FileInfo.FullName;
            // Same naming rule as OutputService.getOutputFileName, e.g. C:\a\b.zip becomes
            // C--a-b.zip.log and /a/b.zip -a-b.zip.log, so the existence check finds logs written
            // earlier.
            string outputFileName = outputFileFullName.Replace(":", "-").Replace("\\", "-").Replace("/", "-") + ".log";
            // With timestamped subfolders every run writes into a new folder, so the check for an
            // existing log is bypassed and the file is always tested.
            if (Configuration.LogSubfolderMode == LogSubfolderModes.CreateAndUseNewSubfolderForCurrentExecutionWithTimestampName || !Configuration.SkipAlreadyDone || !checkIfResultFileExists(outputFileName))
            {
                var p = new TesterProcess();
                ProcessStartInfo startInfo = p.StartInfo;
                startInfo.FileName = exectableFilePath;
                // For example, the format " -t {0}" and the file C:\a.flac give  -t "C:\a.flac";
                // the quotes keep a path that contains spaces together as one argument.
                startInfo.Arguments = string.Format(commandLineArguments, '"' + outputFileFullName + '"');
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = !Configuration.DisplayCommandLine;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;

                testerProcess = p;
                fileBeingTested = FileInfo;

                if (fileTestingTimeoutTimer != null) fileTestingTimeoutTimer.Start();

                TestResponse testResponse = null;
                // The test runs on its own thread while Test blocks on Join, so callers still see
                // Test as a synchronous call.
                TestResponseThread = new Thread(() =>
                {
                    testResponse = threadedP(p);
                })
                { Priority = ThreadPriority.Highest
                };
                TestResponseThread.Start();
                TestResponseThread.Join();

                // Flags set while the process was running take precedence over what checkOutputs
                // returned, and a timeout is checked first.
                if (skippingDueToTimeout) testResponse = new TestResponse(TestResponse.ResultTypes.SkippedDueToTimeout, _skippingDueToTimeOutMessage, string.Empty, GetType());
                else if (skippingOnRequest) testResponse = new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, _skippingOnRequestMessage, string.Empty, GetType());
                else if (stopping) testResponse = new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, _stoppingOnRequestMessage, string.Empty, GetType());

                return testResponse;
            }
            else return new TestResponse(TestResponse.ResultTypes.NotTested, string.Empty, "Output already existed and configuration is set to not retest files in that case.", GetType());
        }

        /// <summary>
        /// checkOutputs reads the redirected output before WaitForExit is called, so the child
        /// process is not left blocked on a full pipe; the started flag is set before Start.
        /// </summary>
        private TestResponse threadedP(TesterProcess p)
        {
            testerProcessHasStarted = true;
            p.Start();
            TestResponse testResponse = checkOutputs(p);
            p.WaitForExit();
            p.Dispose();
            return testResponse;
        }

        protected abstract TestResponse checkOutputs(TesterProcess process);
    }
}
