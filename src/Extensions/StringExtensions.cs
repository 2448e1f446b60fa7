namespace Obdalia.ArchiveTester.Core.Extensions
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Returns the string ending with the given char, appending it only when it is not already
        /// the last one. Example: "C:\a" and "C:\a\" both give "C:\a\".
        /// </summary>
        public static string ForceEnd(this string Text, char End)
        {
            return Text.Length > 0 && Text[Text.Length - 1] == End ? Text : Text + End;
        }
    }
}
