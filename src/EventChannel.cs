/*
 * Gives the core one place to raise its notifications: each Fire method passes its arguments to
 * the matching handler when one is attached and otherwise does nothing. FireThrowException
 * differs, because it rethrows when nobody listens.
 */
using System;

namespace Obdalia.ArchiveTester.Core
{
    internal sealed class EventChannel
    {
        public event Events.FileTestingSkippedDueToTimeoutEventHandler FileTestingSkippedDueToTimeout;
        internal void FireFileTestingSkippedDueToTimeout(System.IO.FileInfo File, ulong fileCount)
        {
            if (FileTestingSkippedDueToTimeout != null)
            {
                FileTestingSkippedDueToTimeout(File, fileCount);
            }
        }

        public event Events.FileTestingSkippedOnRequestEventHandler FileTestingSkippedOnRequest;
        internal void FireFileTestingSkippedOnRequest(System.IO.FileInfo File, ulong fileCount)
        {
            if (FileTestingSkippedOnRequest != null)
            {
                FileTestingSkippedOnRequest(File, fileCount);
            }
        }

        public event Events.CouldNotWriteEventHandler CouldNotWrite;
        internal void FireCouldNotWrite(Output.Logging.LogTypes LogType, string Path, string Content, object ItemBeingLogged, Exception Exception)
        {
            if (CouldNotWrite != null)
            {
                CouldNotWrite(LogType, Path, Content, ItemBeingLogged, Exception);
            }
        }

        public event Events.ThrowExceptionEventHandler ThrowException;
        /// <summary>
        /// With a ThrowException subscriber, the exception goes to that subscriber and execution
        /// continues after this call; without one, it is thrown to the caller of
        /// FireThrowException.
        /// </summary>
        internal void FireThrowException(Exception Exception)
        {
            if (ThrowException != null)
            {
                ThrowException(Exception);
            }
            else
            {
                throw Exception;
            }
        }

        /// <summary>
        /// ExceptionLogged is a plain public delegate field rather than an event, so outside code
        /// can assign it with = and replace any handlers already attached, or invoke it directly.
        /// </summary>
        public Events.ExceptionLoggedEventHandler ExceptionLogged;
        internal void FireExceptionLogged(Output.Logging.LogTypes LogType, Exception Exception)
        {
            if (ExceptionLogged != null)
            {
                ExceptionLogged(LogType, Exception);
            }
        }

        public event Events.RunningTestersCountChangedEventHandler RunningTestersCountChanged;
        internal void FireRunningTestersCountChanged(int Count)
        {
            if (RunningTestersCountChanged != null)
            {
                RunningTestersCountChanged(Count);
            }
        }
    }
}
