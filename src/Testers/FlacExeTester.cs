/*
 * Tests a FLAC file by running the configured flac program with -t and judging the result from its
 * standard error text alone. If a skip flag was set during the run, that flag decides the result.
 * Otherwise the file passes when the lower-cased text contains "ok" and does not contain "error".
 * A read that fails because the streams were closed is reported as skipped on request.
 */
using System;
using Obdalia.ArchiveTester.Core.Extensions;
using Obdalia.ArchiveTester.Core.Output;

namespace Obdalia.ArchiveTester.Core.Testers
{
    /// <summary>
    /// To test FLAC files using Flac.exe.
    /// </summary>
    /// <remarks>
    /// Source of arguments information (as of 2022-09-28):
    /// https://xiph.org/flac/documentation_tools_flac.html#flac_options
    /// </remarks>
    internal sealed class FlacExeTester : AbstractTesterExec
    {
        /// <summary>
        /// Test mode; {0} receives the quoted file path.
        /// </summary>
        private const string __exeArgs = " -t {0}";

        public FlacExeTester(Configuration Configuration, OutputService OutputService)
            : base(Configuration, OutputService, __exeArgs, Configuration.FlacExeFilePath)
        { }

        protected override TestResponse checkOutputs(TesterProcess process)
        {
            string error = string.Empty;
            try
            {
                // Only standard error is read here; standard output is not read.
                error = process.StandardError.ReadToEnd();
                if (skippingDueToTimeout) return new TestResponse(TestResponse.ResultTypes.SkippedDueToTimeout, error, error, GetType());
                if (skippingOnRequest) return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, error, error, GetType());
                if (checkOutput(error)) return new TestResponse(TestResponse.ResultTypes.Passed, error, error, GetType());
                else return new TestResponse(TestResponse.ResultTypes.Failed, error, error, GetType());
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is System.IO.IOException)
            {
                // Reading from a process whose streams were closed during a stop lands here (an
                // IOException under Mono), and the file is reported as skipped on request.
                ex.Ignore();
                return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, error, error, GetType());
            }
        }

        /// <summary>
        /// For example, a log that ends with "ok" and has no "error" passes, while a log that
        /// contains "error" fails even if "ok" also appears. When the lower-cased path contains
        /// either word, the log is passed through avoidFileNameCollisionsWithLogContent with true
        /// instead of being lower-cased here.
        /// </summary>
        private bool checkOutput(string Log)
        {
            string logToCheck;

            string fileNameLower = fileBeingTested.FullName.ToLowerInvariant();
            bool fileNameContainsCheckString = fileNameLower.Contains("ok") || fileNameLower.Contains("error");
            if (fileNameContainsCheckString) logToCheck = avoidFileNameCollisionsWithLogContent(Log, true);
            else logToCheck = Log.ToLowerInvariant();

            return logToCheck.Contains("ok") && !logToCheck.Contains("error");
        }
    }
}
