using System;
using System.IO;
using Obdalia.ArchiveTester.Core.Extensions;
using Obdalia.ArchiveTester.Core.Output;

namespace Obdalia.ArchiveTester.Core.Testers
{
    /// <remarks>
    /// Source of arguments information (as of 2021-08-01):
    /// https://www.rarlab.com/rar/UnRARSource.zip
    /// File: UnrarSrc-6.1.2\Unrar\errhnd.cpp
    /// </remarks>
    internal sealed class UnrarExeTester : AbstractTesterExec
    {
        /// <summary>
        /// -pSKIP supplies a fixed password so encrypted archives do not stop at a prompt.
        /// </summary>
        private const string __exeArgs = " t -pSKIP {0}";
        private const string checkPhraseForSuccess = "All OK";
        private const string checkPhraseIsNotRar = "is not RAR archive";

        public UnrarExeTester(Configuration Configuration, OutputService OutputService)
            : base(Configuration, OutputService, __exeArgs, Configuration.RarExeFilePath)
        { }

        protected override TestResponse checkOutputs(TesterProcess process)
        {
            StreamReader standardOutput = process.StandardOutput;
            StreamReader standardError = process.StandardError;

            try
            {
                // Standard error is read in the background while standard output is read here, so a
                // full pipe on either stream cannot block the tool.
                var errorReading = standardError.ReadToEndAsync();
                string stdOutputStr = standardOutput.ReadToEnd();
                string stdErrorStr = errorReading.GetAwaiter().GetResult();

                return buildResponse(stdOutputStr, stdErrorStr);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is IOException) // I have not been able to get rid of this exception in any other way, even when using the locks and stopping flags. So, ignoring it here...
            {
                ex.Ignore();
                return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, string.Empty, string.Empty, GetType());
            }
            catch (NullReferenceException ex) // This may happen when the executable is disposed prematurely...
            {
                ex.Ignore();
                return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, string.Empty, string.Empty, GetType());
            }
        }

        private TestResponse buildResponse(string stdOutputStr, string stdErrorStr)
        {
            TestResponse.ResultTypes result;

            // Skip flags take precedence over the output, then any standard error text means
            // failure.
            if (skippingDueToTimeout) result = TestResponse.ResultTypes.SkippedDueToTimeout;
            else if (skippingOnRequest) result = TestResponse.ResultTypes.SkippedOnRequest;
            else if (!string.IsNullOrEmpty(stdErrorStr)) result = TestResponse.ResultTypes.Failed;
            else result = checkOutput(stdOutputStr);

            return new TestResponse(result, stdOutputStr, stdErrorStr, GetType());
        }

        private TestResponse.ResultTypes checkOutput(string Log)
        {
            string logToCheck;
            if (fileBeingTested.FullName.Contains(checkPhraseForSuccess) || fileBeingTested.FullName.Contains(checkPhraseIsNotRar)) logToCheck = avoidFileNameCollisionsWithLogContent(Log, false);
            else logToCheck = Log;

            string[] lines = splitLog(logToCheck, 128);
            // Only the last line is checked for success; this assumes splitLog returns at least
            // one element.
            string lastLine = lines[lines.Length - 1];

            if (lastLine == checkPhraseForSuccess)
                return TestResponse.ResultTypes.Passed;

            // The original Log is searched here, not logToCheck, and the comparison ignores case.
            if (Log.ToLower().Contains(checkPhraseIsNotRar.ToLower())) // To compare with a "lampshaded string": https://pvs-studio.com/en/blog/posts/csharp/1145/
                return TestResponse.ResultTypes.CouldNotTestUsingThisTester;

            return TestResponse.ResultTypes.Failed;
        }
    }
}
