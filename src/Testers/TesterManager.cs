/*
 * Chooses which tester handles each archive type, based on which external programs are configured
 * and exist on disk. The constructor walks every ArchiveTypes value, looks up the tester types
 * that can handle it, and records a type only when that tester's program is available. GetTester
 * then builds a new tester instance on every call. A self-extracting exe of mixed type goes to the
 * RAR tester whenever its program exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obdalia.ArchiveTester.Core.Models;
using Obdalia.ArchiveTester.Core.Output;

namespace Obdalia.ArchiveTester.Core.Testers
{
    internal sealed class TesterManager
    {
        private Configuration Configuration;
        private OutputService OutputService;

        /// <summary>
        /// Keyed by a nullable archive type so GetTester can be called with null; null is never
        /// added as a key, so such a call returns no tester.
        /// </summary>
        public IDictionary<ArchiveTypes?, Type> TestersByArchiveType = new Dictionary<ArchiveTypes?, Type>();
        private bool rarExeFound;

        public TesterManager(Configuration Configuration, OutputService OutputService, EventChannel eventChannel)
        {
            this.Configuration = Configuration;
            this.OutputService = OutputService;

            var TestersTypesByArchiveTypes = new TestersTypesByArchiveTypes();
            // A path equal to "Do not test", in any letter case, turns the program off even if a
            // file by that name exists.
            rarExeFound = !Configuration.RarExeFilePath.Equals("Do not test", StringComparison.InvariantCultureIgnoreCase) && File.Exists(Configuration.RarExeFilePath);
            bool sevenzExeFound = !Configuration.SevenZipExeFilePath.Equals("Do not test", StringComparison.InvariantCultureIgnoreCase) && File.Exists(Configuration.SevenZipExeFilePath);
            bool flacExeFound = !Configuration.FlacExeFilePath.Equals("Do not test", StringComparison.InvariantCultureIgnoreCase) && File.Exists(Configuration.FlacExeFilePath);

            var archiveTypesValues = Enum.GetValues(typeof(ArchiveTypes));
            for (int h = 0, i = archiveTypesValues.Length; h < i; h++)
            {
                var archiveType = (ArchiveTypes)archiveTypesValues.GetValue(h);

                Type[] testerTypes = TestersTypesByArchiveTypes[archiveType];
                for (int j = 0, k = testerTypes.Length; j < k; j++)
                {
                    var testerType = testerTypes[j];

                    // Dictionary.Add throws on a second entry, so each archive type may list at
                    // most one tester whose program is found.
                    if (sevenzExeFound && testerType == typeof(SevenzExeTester)) TestersByArchiveType.Add(archiveType, testerType);
                    else if (rarExeFound && testerType == typeof(UnrarExeTester)) TestersByArchiveType.Add(archiveType, testerType);
                    else if (flacExeFound && testerType == typeof(FlacExeTester)) TestersByArchiveType.Add(archiveType, testerType);
                }
            }
        }

        public ArchiveTypes?[] getTestableTypes()
        {
            // The archive types that were given a tester in the constructor.
            return TestersByArchiveType.Keys.Where(t => t != null).ToArray();
        }

        public SevenzExeTester GetSevenzExeTester()
        {
            return new SevenzExeTester(Configuration, OutputService);
        }

        public ITester GetTester(ArchiveTypes? archiveType, FileExtensions? fileExtensions)
        {
            // Checked before the dictionary lookup: an exe of mixed type goes to UnrarExeTester,
            // although Mixed otherwise maps to SevenzExeTester.
            if (rarExeFound && archiveType == ArchiveTypes.Mixed && fileExtensions == FileExtensions.exe)
                return new UnrarExeTester(Configuration, OutputService);

            if (!TestersByArchiveType.ContainsKey(archiveType)) return null;

            Type testerType = TestersByArchiveType[archiveType];
            if (testerType == typeof(UnrarExeTester)) return new UnrarExeTester(Configuration, OutputService);
            else if (testerType == typeof(SevenzExeTester)) return new SevenzExeTester(Configuration, OutputService);
            else if (testerType == typeof(FlacExeTester)) return new FlacExeTester(Configuration, OutputService);
            else return null;
        }
    }
}
