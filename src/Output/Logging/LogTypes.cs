/*
 * Kinds of log entries, from exceptions at discovery or test time to each test outcome.
 */
namespace Obdalia.ArchiveTester.Core.Output.Logging {
    public enum LogTypes {
        ExceptionAtDiscoverTime,
        ExceptionAtTestTime,
        Failed,
        Passed,
        NonTestable,
        NotTested,
        SkippedDueToTimeout,
        SkippedOnRequest,
        TesterNotFound
    }
}
