namespace Obdalia.ArchiveTester.Core.Output.Logging
{
    /// <summary>
    /// One debug log file per value, named after it.
    /// </summary>
    internal enum DebugLogTypes
    {
        DiscoveredTestableFiles,
        DiscoveredNonTestableFiles,
        PassedFiles,
        FailedFiles,
        NotTestedFiles,
        SkippedDueToTimeoutFiles,
        SkippedOnRequestFiles,
        TesterNotFoundFiles,
        Misc
    }
}
