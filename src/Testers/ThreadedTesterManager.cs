/*
 * Tracks running testers by the file each one is testing and reports the new count through the
 * EventChannel after every change. Add and Remove lock the dictionary. Skip and the stop pass copy
 * the entries under the lock and then call each tester after the lock is released. Stop runs the
 * stop pass on a background thread and calls the given callback once no testers remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Obdalia.ArchiveTester.Core.Testers
{
    /// <summary>
    /// Thread-friendly (?) manager for ThreadedTester instancs.
    /// </summary>
    internal class ThreadedTesterManager
    {
        public int Count { get { return threadedTesters.Count; } }

        private readonly IDictionary<FileInfo, ThreadedTester> threadedTesters = new Dictionary<FileInfo, ThreadedTester>();
        private readonly EventChannel eventChannel;

        public ThreadedTesterManager(EventChannel EventChannel)
        {
            eventChannel = EventChannel;
        }

        private void FireRunningTestersCountChanged()
        {
            eventChannel.FireRunningTestersCountChanged(threadedTesters.Count);
        }

        public void Add(FileInfo fileInfo, ThreadedTester threadedTester)
        {
            // Dictionary.Add throws if the file is already present, so each file can have only one
            // tester at a time.
            lock (threadedTesters) threadedTesters.Add(fileInfo, threadedTester);
            FireRunningTestersCountChanged();
        }

        public void Remove(FileInfo fileInfo)
        {
            // Removing a file that is not present is allowed, and the count event fires either
            // way.
            lock (threadedTesters) if (threadedTesters.Keys.Contains(fileInfo)) threadedTesters.Remove(fileInfo);
            FireRunningTestersCountChanged();
        }

        /// <summary>
        /// Removes the entry through the dictionary's collection of pairs, so it is removed only
        /// when both the file and the tester match.
        /// </summary>
        private void Remove(KeyValuePair<FileInfo, ThreadedTester> item)
        {
            lock (threadedTesters) threadedTesters.Remove(item);
            FireRunningTestersCountChanged();
        }

        public void Skip()
        {
            KeyValuePair<FileInfo, ThreadedTester>[] currentKeysValuePairs;
            lock (threadedTesters) currentKeysValuePairs = threadedTesters.ToArray();
            // Walks the copied entries from the end: each tester is told to skip, then its file is
            // removed from the manager.
            for (int h = currentKeysValuePairs.Length - 1; h >= 0; h--)
            {
                KeyValuePair<FileInfo, ThreadedTester> item;
                try { item = currentKeysValuePairs[h]; }
                catch { continue; }

                item.Value?.Skip();
                Remove(item.Key);
            }
        }

        /// <summary>
        /// This method will run in its own thread, stopping and removing all itens added to the manager.
        /// </summary>
        public void Stop(Action ProcessEndedCallback)
        {
            new Thread(() =>
            {
                threadedStop(ProcessEndedCallback);
            })
            {
                IsBackground = true
            }.Start();
        }

        private void threadedStop(Action ProcessEndedCallback)
        {
            // Repeats until empty, since testers may be added while stopping; an exception from
            // a tester's Stop is swallowed and the pass retried.
            while (threadedTesters.Count > 0)
            {
                try
                {
                    KeyValuePair<FileInfo, ThreadedTester>[] currentKeysValuePairs;
                    lock (threadedTesters) currentKeysValuePairs = threadedTesters.ToArray();
                    for (int h = currentKeysValuePairs.Length - 1; h >= 0; h--)
                    {
                        var item = currentKeysValuePairs[h];
                        var p = item.Value;
                        if (p != null) p.Stop();
                        Remove(item.Key);
                    }
                    Thread.Sleep(10);
                }
                catch { }
            }
            // Clears anything added after the last pass so the count reported next is zero.
            lock (threadedTesters) threadedTesters.Clear();
            FireRunningTestersCountChanged();

            while (threadedTesters.Count > 0)
            {
                threadedStop(() => { }); // The callback is left to this call, so it runs once.
                Thread.Sleep(50);
            }

            // The callback runs only after the dictionary has been seen empty.
            ProcessEndedCallback();
        }
    }
}
