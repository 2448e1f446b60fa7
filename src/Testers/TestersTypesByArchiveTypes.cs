/*
 * A fixed table from each archive type to the tester types that can handle it, filled in the
 * constructor. TesterManager reads it once for each archive type to pick the testers whose
 * programs are available.
 */
using System;
using System.Collections.Generic;

namespace Obdalia.ArchiveTester.Core.Testers
{
    /// <summary>
    /// Dictionary with Tester types per archive type.
    /// </summary>
    internal sealed class TestersTypesByArchiveTypes : Dictionary<ArchiveTypes, Type[]>
    {
        public TestersTypesByArchiveTypes() : base()
        {
            Type sevenzExeTesterType = typeof(SevenzExeTester);
            Type unrarExeTesterType = typeof(UnrarExeTester);
            Type flacExeTesterType = typeof(FlacExeTester);

            // Each entry has exactly one tester type: RAR uses the unrar tester, FLAC uses the
            // flac tester, and every other type, including Mixed, uses 7-Zip.
            Add(ArchiveTypes.Rar, new Type[] { unrarExeTesterType });
            Add(ArchiveTypes.BZip2, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.Gz, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.SevenZip, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.Tar, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.Wim, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.Xz, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.Zip, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.Mixed, new Type[] { sevenzExeTesterType });
            Add(ArchiveTypes.Flac, new Type[] { flacExeTesterType });
        }
    }
}
