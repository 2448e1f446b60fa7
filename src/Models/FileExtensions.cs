namespace Obdalia.ArchiveTester.Core.Models
{
    /// <summary>
    /// The file extensions the tester knows; digits are spelled out, e.g. rZeroZero is .r00.
    /// </summary>
    internal enum FileExtensions
    {
        bz2,
        gz,
        rar,
        rZeroZero,
        rZeroOne,
        flac,
        sevenZ,
        tar,
        wim,
        xz,
        zip,
        zZeroZero,
        zZeroOne,
        zeroZeroOne,
        exe
    }
}
