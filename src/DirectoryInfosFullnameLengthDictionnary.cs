/*
 * Keeps a set of directories grouped by the length of their full path, so a lookup only compares
 * entries whose FullName has the same length. Add and Contains use the same match: equal
 * last-write UTC ticks, and Name and FullName equal ignoring case.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obdalia.ArchiveTester.Core
{
    internal sealed class DirectoryInfosFullnameLengthDictionnary : Dictionary<int, List<DirectoryInfo>>
    {
        public void Add(DirectoryInfo directoryInfo)
        {
            string fullName = directoryInfo.FullName;
            int lenght = fullName.Length;
            // The first directory with a given path length opens a new bucket without any
            // comparison.
            if (!Keys.Contains(lenght))
            {
                Add(lenght, new List<DirectoryInfo> { directoryInfo });
            }
            else
            {
                List<DirectoryInfo> List = this[lenght];
                string name = directoryInfo.Name;
                const System.StringComparison COMPARAISON = System.StringComparison.OrdinalIgnoreCase;
                long lastWriteTimeUtcTicks = directoryInfo.LastWriteTimeUtc.Ticks;
                for (int i = 0, loopTo = List.Count - 1; i <= loopTo; i++)
                {
                    DirectoryInfo loopTargetActiveDirectory = List[i];
                    // The match includes the timestamp, so the same path seen again with a
                    // different last-write time is added as a second entry. Adding "C:\Logs" and
                    // then "c:\logs" with equal times leaves one entry, the first one.
                    if (loopTargetActiveDirectory.LastWriteTimeUtc.Ticks == lastWriteTimeUtcTicks && loopTargetActiveDirectory.Name.Equals(name, COMPARAISON) && loopTargetActiveDirectory.FullName.Equals(fullName, COMPARAISON))
                    {
                        return;
                    }
                }

                List.Add(directoryInfo);
            }
        }

        public bool Contains(DirectoryInfo directoryInfo)
        {
            string fullName = directoryInfo.FullName;
            int lenght = fullName.Length;
            if (!Keys.Contains(lenght))
            {
                return false;
            }
            else
            {
                List<DirectoryInfo> List = this[lenght];
                string Name = directoryInfo.Name;
                const System.StringComparison COMPARAISON = System.StringComparison.OrdinalIgnoreCase;
                long lastWriteTimeUtcTicks = directoryInfo.LastWriteTimeUtc.Ticks;
                for (int i = 0, loopTo = List.Count - 1; i <= loopTo; i++)
                {
                    DirectoryInfo loopTargetActiveDirectory = List[i];
                    // This is the same test as in Add, so Contains returns true exactly for the
                    // items that Add would skip.
                    if (loopTargetActiveDirectory.LastWriteTimeUtc.Ticks == lastWriteTimeUtcTicks && loopTargetActiveDirectory.Name.Equals(Name, COMPARAISON) && loopTargetActiveDirectory.FullName.Equals(fullName, COMPARAISON)) { return true; }
                }

                return false;
            }
        }
    }
}
