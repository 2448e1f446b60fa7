/*
 * Maps an archive file's extension to the archive type used to test it, returning null when no
 * extension is given or the extension is not one of those listed. The string overload first
 * derives the extension from a file name with FileExtension.GetFileExtension, then passes the
 * result to the overload that matches its type.
 */
using Obdalia.ArchiveTester.Core.Models;

namespace Obdalia.ArchiveTester.Core
{
    internal sealed class ArchiveType
    {
        public static ArchiveTypes? GetArchiveType(FileExtensions? FileExtension)
        {
            if (FileExtension.HasValue)
            {
                // Several extensions share one type: rar, rZeroZero and rZeroOne all give Rar;
                // zip, zZeroZero and zZeroOne give Zip; and zeroZeroOne and exe give Mixed.
                switch (FileExtension.Value)
                {
                    case FileExtensions.bz2:
                        return ArchiveTypes.BZip2;
                    case FileExtensions.gz:
                        return ArchiveTypes.Gz;
                    case FileExtensions.rar:
                    case FileExtensions.rZeroZero:
                    case FileExtensions.rZeroOne:
                        return ArchiveTypes.Rar;
                    case FileExtensions.flac:
                        return ArchiveTypes.Flac;
                    case FileExtensions.sevenZ:
                        return ArchiveTypes.SevenZip;
                    case FileExtensions.tar:
                        return ArchiveTypes.Tar;
                    case FileExtensions.wim:
                        return ArchiveTypes.Wim;
                    case FileExtensions.xz:
                        return ArchiveTypes.Xz;
                    case FileExtensions.zip:
                    case FileExtensions.zZeroZero:
                    case FileExtensions.zZeroOne:
                        return ArchiveTypes.Zip;
                    case FileExtensions.zeroZeroOne:
                    case FileExtensions.exe:
                        return ArchiveTypes.Mixed;
                    // An extension with no case here, such as a value added to the enum later,
                    // gives null, just like a missing value.
                    default: return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static ArchiveTypes? GetArchiveType(FileExtension fileExtension)
        {
            return GetArchiveType(fileExtension);
        }

        public static ArchiveTypes? GetArchiveType(string FileName)
        {
            return GetArchiveType(FileExtension.GetFileExtension(FileName));
        }
    }
}
