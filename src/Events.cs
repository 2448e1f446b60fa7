/*
 * Declares the delegate signatures for the notifications raised through EventChannel; they are
 * nested in Events, so code names them as Events.ThrowExceptionEventHandler and the like.
 */
using System;

namespace Obdalia.ArchiveTester.Core
{
    public sealed class Events
    {
        public delegate void ExceptionLoggedEventHandler(Output.Logging.LogTypes LogType, Exception Exception);

        /// <summary>
        /// The two skip handlers share one signature: the file concerned and a ulong count.
        /// </summary>
        public delegate void FileTestingSkippedDueToTimeoutEventHandler(System.IO.FileInfo File, ulong fileCount);

        public delegate void FileTestingSkippedOnRequestEventHandler(System.IO.FileInfo File, ulong fileCount);

        public delegate void CouldNotWriteEventHandler(Output.Logging.LogTypes LogType, string Path, string Content, object ItemBeingLogged, Exception Exception);

        public delegate void RunningTestersCountChangedEventHandler(int Count);

        public delegate void ThrowExceptionEventHandler(Exception Exception);
    }
}
