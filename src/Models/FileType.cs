using System.IO;
using System.Text.RegularExpressions;

namespace Obdalia.ArchiveTester.Core.Models
{
    internal static class FileType
    {
        private static readonly Regex multivolumeRarPart = new Regex(@"\.part(\d+)\.rar$", RegexOptions.IgnoreCase);

        /// <summary>
        /// True for a later volume of a set named name.partN.rar, N > 1 (part2, part02...); false
        /// for the first volume and for any other .rar.
        /// </summary>
        public static bool IsNonFirstVolumeOfMultivolumeRar(string FileName)
        {
            Match match = multivolumeRarPart.Match(FileName);
            return match.Success && ulong.Parse(match.Groups[1].Value) > 1;
        }

        /// <summary>
        /// For x.r01 or x.z01: true when the set's first volume, x.r00 or x.z00 in the same
        /// folder, exists.
        /// </summary>
        public static bool IsNonFirstVolumeOfMultivolumeLetterNumber(string FullName)
        {
            return File.Exists(FullName.Substring(0, FullName.Length - 2) + "00");
        }
    }
}
