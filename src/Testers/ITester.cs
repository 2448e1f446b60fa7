/*
 * A disposable tester of one file that a caller can skip or stop.
 */
using System;
using System.IO;

namespace Obdalia.ArchiveTester.Core.Testers
{
    internal interface ITester : IDisposable
    {
        TestResponse Test(FileInfo FileInfo);

        void Skip();

        void Stop();
    }
}
