/*
 * Bundles the run settings: Configuration takes every option through one constructor and exposes
 * them as get-only properties, while its RuntimeConfiguration field carries flags that can be set.
 * The constructor adjusts two inputs before storing them: it turns a zero testing timeout into one
 * tick and passes the result output path through ForceEnd with the directory separator. All other
 * arguments are stored as given.
 */
using Obdalia.ArchiveTester.Core.Extensions;
using System;
using System.IO;

namespace Obdalia.ArchiveTester.Core
{
    /// <summary>
    /// Unlike Configuration's properties, these flags have setters, so they can change after
    /// construction; each Configuration creates its own instance when its fields are initialized.
    /// </summary>
    internal sealed class RuntimeConfiguration
    {
        internal bool RarexeFound { get; set; }
        internal bool SevenzexeFound { get; set; }
    }

    public sealed class Configuration
    {
        internal bool DisplayCommandLine { get; }
        internal string FlacExeFilePath { get; }
        internal TimeSpan? FileTestingTimeout { get; }
        internal byte LogSubfolderMode { get; }
        internal string LogSubfolderMode_CustomFolder_Name { get; }
        internal string LogSubfolderMode_Timestamp_FormatString { get; }
        internal bool LogSubfolderMode_Timestamp_UTC { get; }
        internal uint MaximumThreadCount { get; }
        internal string RarExeFilePath { get; }
        internal string ResultOutputPath { get; }
        internal string SevenZipExeFilePath { get; }
        internal bool SkipAlreadyDone { get; }
        internal string[] PathsToBeTested { get; }
        internal string[] FilesToBeExcluded { get; }
        internal string[] FoldersToBeExcluded { get; }
        internal bool WriteOkResults { get; }
        internal string[] FoldersToSkip { get; }
        internal bool TryTestingExe { get; }
        internal bool GenerateDebugForms { get; }
        internal RuntimeConfiguration RuntimeConfiguration = new RuntimeConfiguration();
        public Configuration(string[] PathsToBeTested, string[] FoldersToBeExcluded, string[] FilesToBeExcluded, string ResultOutputPath, string FlacExeFilePath, uint MaximumThreadCount, string RarExeFilePath, string SevenZipExeFilePath, byte LogSubfolderMode, string LogSubfolderMode_Timestamp_FormatString, bool LogSubfolderMode_Timestamp_UTC, string LogSubfolderMode_CustomFolder_Name, bool SkipAlreadyDone, bool WriteOkResults, TimeSpan? FileTestingTimeout, string[] FoldersToSkip, bool TryTestingExe, bool GenerateDebugForms)
        {
            // A zero timeout is replaced by one tick (100 nanoseconds), so the stored value is
            // never zero; null and non-zero values, including negative ones, pass through
            // unchanged.
            if (FileTestingTimeout.HasValue && FileTestingTimeout.Value.Ticks == 0L)
            {
                FileTestingTimeout = new TimeSpan(1L);
            }
            this.FileTestingTimeout = FileTestingTimeout;
            this.FlacExeFilePath = FlacExeFilePath;
            this.LogSubfolderMode = LogSubfolderMode;
            this.LogSubfolderMode_CustomFolder_Name = LogSubfolderMode_CustomFolder_Name;
            this.LogSubfolderMode_Timestamp_FormatString = LogSubfolderMode_Timestamp_FormatString;
            this.LogSubfolderMode_Timestamp_UTC = LogSubfolderMode_Timestamp_UTC;
            this.MaximumThreadCount = MaximumThreadCount;
            this.RarExeFilePath = RarExeFilePath;
            // Only ResultOutputPath gets this treatment; the other path arguments, such as the
            // executable paths, are kept exactly as passed.
            this.ResultOutputPath = ResultOutputPath.ForceEnd(Path.DirectorySeparatorChar);
            this.SevenZipExeFilePath = SevenZipExeFilePath;
            this.SkipAlreadyDone = SkipAlreadyDone;
            // The arrays are stored by reference, not copied, so later changes the caller makes to
            // them show through these properties.
            this.PathsToBeTested = PathsToBeTested;
            this.FoldersToBeExcluded = FoldersToBeExcluded;
            this.FilesToBeExcluded = FilesToBeExcluded;
            this.FoldersToSkip = FoldersToSkip;
            this.WriteOkResults = WriteOkResults;
            this.TryTestingExe = TryTestingExe;
            this.GenerateDebugForms = GenerateDebugForms;
        }
    }
}
