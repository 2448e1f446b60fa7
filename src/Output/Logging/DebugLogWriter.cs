/*
 * Buffers debug messages in one in-memory queue per DebugLogTypes value and writes them to disk
 * from a timer that fires every 500 ms. Add enqueues on the caller's thread and tick drains every
 * queue into a file named after its type. Both methods are synchronized on the instance, so a
 * flush never sees a queue that is half changed. Dispose stops the timer first and then runs one
 * last tick, so messages added before Dispose are still written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;

namespace Obdalia.ArchiveTester.Core.Output.Logging
{
    internal class DebugLogWriter : IDisposable
    {
        /// <summary>
        /// Used as a plain prefix when file names are built, so it must already end with a
        /// separator; the constructor creates the folder if it does not exist.
        /// </summary>
        private string debugLoFolderPath;
        /// <summary>
        /// Kept in a field so Dispose can detach the same delegate the constructor attached.
        /// </summary>
        private System.Timers.ElapsedEventHandler tickEventHandler;

        private Dictionary<DebugLogTypes, Queue<string>> queues = new Dictionary<DebugLogTypes, Queue<string>>();
        private Timer timer = new Timer();

        internal DebugLogWriter(string DebugLoFolderPath)
        {
            debugLoFolderPath = DebugLoFolderPath;
            if (!Directory.Exists(DebugLoFolderPath)) Directory.CreateDirectory(DebugLoFolderPath);

            tickEventHandler = new System.Timers.ElapsedEventHandler(tick);
            timer.Elapsed += tickEventHandler;
            timer.Interval = 500; // In milliseconds
            timer.Start();
        }

        [MethodImpl(MethodImplOptions.Synchronized)] // The timer thread's tick empties the queues.
        public void Add(DebugLogTypes DebugLogType, string Message)
        {
            // Each type gets its own queue on first use.
            if (!queues.Keys.Contains(DebugLogType)) queues.Add(DebugLogType, new Queue<string>());
            queues[DebugLogType].Enqueue(Message);
        }

        [MethodImpl(MethodImplOptions.Synchronized)] // The last tick may still run when Dispose writes.
        private void tick(Object source, ElapsedEventArgs e)
        {
            // The keys are copied so the loop works on a fixed set of types, even if Add registers
            // a new type during the flush.
            DebugLogTypes[] queuesKeysCopy = queues.Keys.ToArray();
            for (int h = 0, i = queuesKeysCopy.Length; h < i; h++)
            {
                DebugLogTypes queueKey = queuesKeysCopy[h];
                // For example, a folder of Logs\ and a key whose name is Foo give the file
                // Logs\Foo-debug.log.
                string logFilePath = debugLoFolderPath + queueKey.ToString() + "-debug.log";
                Queue<string> queue = queues[queueKey];
                while (queue.Count > 0)
                {
                    string message = queue.Dequeue();
                    writeToLogFile(logFilePath, message);
                }
            }
        }

        private void writeToLogFile(string LogFilePath, string Message)
        {
            // A CRLF is written before each message except the first one in a new file, so the
            // file has no leading or trailing blank line; writing A and then B gives A\r\nB.
            bool fileExists = File.Exists(LogFilePath);
            string lineBreak = "\r\n";
            if (!fileExists)
            {
                File.Create(LogFilePath).Dispose();
                lineBreak = string.Empty;
            }

            File.AppendAllText(LogFilePath, lineBreak + Message);
        }

        public void Dispose()
        {
            // The timer is stopped and unhooked before the final flush, so only the explicit tick
            // below does the last writes.
            timer.Stop();
            timer.Elapsed -= tickEventHandler;
            timer.Dispose();
            // Writes what is still queued, so a run shorter than one tick is logged too.
            tick(this, null);
        }
    }
}
