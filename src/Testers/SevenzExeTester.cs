using System;
using Obdalia.ArchiveTester.Core.Extensions;
using Obdalia.ArchiveTester.Core.Output;

namespace Obdalia.ArchiveTester.Core.Testers
{
    /// <summary>
    /// To test (some) archive files using 7z.exe.
    /// </summary>
    /// <remarks>
    /// Source of arguments information (as of 2021-08-01):
    /// https://sevenzip.osdn.jp/chm/cmdline/switches/password.htm
    /// https://sevenzip.osdn.jp/chm/cmdline/commands/test.htm
    /// https://sevenzip.osdn.jp/chm/cmdline/switches/charset.htm
    /// </remarks>
    internal sealed class SevenzExeTester : AbstractTesterExec
    {
        /// <summary>
        /// -pSKIP supplies a fixed password so encrypted archives do not stop at a prompt;
        /// -sccUTF-8 sets the console charset to UTF-8.
        /// </summary>
        private const string __exeArgs = " t -pSKIP {0} -sccUTF-8";
        private const string checkPhrase = "Everything is Ok";

        public SevenzExeTester(Configuration Configuration, OutputService OutputService)
            : base(Configuration, OutputService, __exeArgs, Configuration.SevenZipExeFilePath)
        { }

        protected override TestResponse checkOutputs(TesterProcess process)
        {
            string output = string.Empty;
            string error = string.Empty;

            try
            {
                // Standard output is read in the background while standard error is read here, so a
                // full pipe on either stream cannot block the tool.
                var outputReading = process.StandardOutput.ReadToEndAsync();
                error = process.StandardError.ReadToEnd();
                output = outputReading.GetAwaiter().GetResult();

                if (skippingDueToTimeout) return new TestResponse(TestResponse.ResultTypes.SkippedDueToTimeout, output, error, GetType());
                if (skippingOnRequest) return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, output, error, GetType());

                // Any text on standard error means failure, even if the success phrase is present
                // in standard output.
                if (!string.IsNullOrEmpty(error))
                    return new TestResponse(TestResponse.ResultTypes.Failed, output, error, GetType());

                if (checkOutput(output)) return new TestResponse(TestResponse.ResultTypes.Passed, output, error, GetType());
                else return new TestResponse(TestResponse.ResultTypes.Failed, output, error, GetType());
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is System.IO.IOException) // I have not been able to get rid of this exception in any other way, even when using the locks and stopping flags. So, ignoring it here...
            {
                ex.Ignore();
                return new TestResponse(TestResponse.ResultTypes.SkippedOnRequest, output, error, GetType());
            }
        }

        private bool checkOutput(string Log)
        {
            string logToCheck;
            // When the path itself contains the success phrase, the file name in the log is
            // neutralised so it cannot match.
            if (fileBeingTested.FullName.Contains(checkPhrase)) logToCheck = avoidFileNameCollisionsWithLogContent(Log, false);
            else logToCheck = Log;

            string[] lines = splitLog(logToCheck, 128);

            int l = 0, m = lines.Length;
            for (; l < m; l++)
            {
                // The phrase must fill a whole line exactly; a line merely containing it does not
                // count.
                if (lines[l] == checkPhrase) return true;
            }

            return false;
        }
    }
}
