/*
 * Turns a file name into the FileExtensions value of its last extension, which is how the tester
 * tells known file kinds apart. Matching ignores case, and an unknown extension or no extension
 * gives null.
 */
using System.IO;

namespace Obdalia.ArchiveTester.Core.Models
{
    internal class FileExtension
    {
        /// <summary>
        /// Gives the known extension of the name's last extension, ignoring case, or null for any
        /// other extension or none. Example: "a.tar.GZ" gives gz.
        /// </summary>
        public static FileExtensions? GetFileExtension(string FileName)
        {
            // Path.GetExtension keeps the leading dot and gives an empty string for a name without
            // one, which reaches default; only the last extension counts, so "set.part2.rar" gives
            // rar and FileType decides which volume it is.
            switch (Path.GetExtension(FileName).ToLowerInvariant())
            {
                case ".bz2": return FileExtensions.bz2;
                case ".gz": return FileExtensions.gz;
                case ".rar": return FileExtensions.rar;
                case ".r00": return FileExtensions.rZeroZero;
                case ".r01": return FileExtensions.rZeroOne;
                case ".flac": return FileExtensions.flac;
                case ".7z": return FileExtensions.sevenZ;
                case ".tar": return FileExtensions.tar;
                case ".wim": return FileExtensions.wim;
                case ".xz": return FileExtensions.xz;
                case ".zip": return FileExtensions.zip;
                case ".z00": return FileExtensions.zZeroZero;
                case ".z01": return FileExtensions.zZeroOne;
                case ".001": return FileExtensions.zeroZeroOne;
                case ".exe": return FileExtensions.exe;
                default: return null;
            }
        }
    }
}
