namespace Obdalia.ArchiveTester.Core
{
    /// <summary>
    /// Archive kinds, each served by the testers listed in TestersTypesByArchiveTypes.
    /// </summary>
    internal enum ArchiveTypes
    {
        Rar,
        BZip2,
        Gz,
        SevenZip,
        Tar,
        Wim,
        Xz,
        Zip,
        Mixed,
        Flac
    }
}
