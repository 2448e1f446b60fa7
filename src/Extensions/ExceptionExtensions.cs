using System;

namespace Obdalia.ArchiveTester.Core.Extensions
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        /// Does nothing: marks an exception that is swallowed on purpose.
        /// </summary>
        public static void Ignore(this Exception Exception)
        {
        }
    }
}
