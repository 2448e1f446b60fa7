/*
 * Keeps a set of files grouped by the length of their full path, like the directory version but
 * matching on file size instead of last-write time. Add and Contains treat two entries as the same
 * when Length is equal and Name and FullName are equal ignoring case.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obdalia.ArchiveTester.Core
{
    internal sealed class FileInfosFullnameLengthDictionnary : Dictionary<int, List<FileInfo>>
    {
        public void Add(FileInfo fileInfo)
        {
            string fileFullName = fileInfo.FullName;
            int lenght = fileFullName.Length;
            if (!Keys.Contains(lenght))
            {
                Add(lenght, new List<FileInfo> { fileInfo });
            }
            else
            {
                List<FileInfo> List = this[lenght];
                string fileName = fileInfo.Name;
                // Length is read only once a bucket for this path length exists, and
                // FileInfo.Length throws when the file cannot be found. So a missing file fails
                // here, but not when it is the first to open a bucket.
                long fileLength = fileInfo.Length;
                const System.StringComparison COMPARAISON = System.StringComparison.OrdinalIgnoreCase;
                for (int i = 0, loopTo = List.Count - 1; i <= loopTo; i++)
                {
                    FileInfo loopTargetActiveFile = List[i];
                    if (loopTargetActiveFile.Length == fileLength && loopTargetActiveFile.Name.Equals(fileName, COMPARAISON) && loopTargetActiveFile.FullName.Equals(fileFullName, COMPARAISON))
                    {
                        return;
                    }
                }

                List.Add(fileInfo);
            }
        }

        public bool Contains(FileInfo fileInfo)
        {
            string fileFullName = fileInfo.FullName;
            int lenght = fileFullName.Length;
            if (!Keys.Contains(lenght))
            {
                return false;
            }
            else
            {
                List<FileInfo> List = this[lenght];
                string fileName = fileInfo.Name;
                // Contains reads Length whenever the bucket exists, so it can throw for a file
                // that no longer exists.
                long fileLength = fileInfo.Length;
                const System.StringComparison COMPARAISON = System.StringComparison.OrdinalIgnoreCase;
                for (int i = 0, loopTo = List.Count - 1; i <= loopTo; i++)
                {
                    FileInfo loopTargetActiveFile = List[i];
                    if (loopTargetActiveFile.Length == fileLength && loopTargetActiveFile.Name.Equals(fileName, COMPARAISON) && loopTargetActiveFile.FullName.Equals(fileFullName, COMPARAISON))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
