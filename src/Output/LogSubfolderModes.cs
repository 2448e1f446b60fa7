namespace Obdalia.ArchiveTester.Core.Output
{
    /// <summary>
    /// Values for Configuration's LogSubfolderMode: where below the output folder the logs go.
    /// </summary>
    public static class LogSubfolderModes
    {
        public const byte DoNot_create_or_use_folder = 0;
        public const byte CreateAndUseNewSubfolderForCurrentExecution = 1;
        public const byte CreateAndUseNewSubfolderForCurrentExecutionWithTimestampName = 2;
    }
}
