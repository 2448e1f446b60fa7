/*
 * Builds a folder layout for test result logs and writes one log file per tested item into the
 * folder for its outcome. The constructor turns configuration into a root path, optionally adding
 * a timestamp or custom subfolder, and derives one outcome folder per category beneath it. The
 * public WriteToLog overloads each pick a folder, a file name derived from the item's full path,
 * and the content, then pass them to the private WriteToLog, which creates the folder and writes
 * the file. Errors while writing are caught and reported through the event channel instead of
 * being thrown to the caller.
 */
using System;
using System.IO;
using System.Text;
using Obdalia.ArchiveTester.Core.Extensions;

namespace Obdalia.ArchiveTester.Core {

    internal class OutputService {

        private EventChannel eventChannel { get; }

        /// <summary>
        /// Root after the subfolder mode has been applied; also the target folder for the
        /// Non_testable log and for any log type without its own folder.
        /// </summary>
        private string outputPathRoot { get; set; }

        public string OutputPassed { get; }

        public string OutputNotTested { get; }

        public string OutputTesterNotFound { get; }

        public string OutputFailed { get; }

        public string OutputExecptionAtDiscoverTime { get; }

        public string OutputExecptionAtTestTime { get; }

        public string OutputSkippedDueToTimeout { get; }

        public string OutputSkippedRequested { get; }

        /// <summary>
        /// Only the root folder is created here; the outcome folders are created by the private
        /// WriteToLog the first time something is written to them.
        /// </summary>
        public OutputService(EventChannel EventChannel, Configuration Configuration) {
            eventChannel = EventChannel;

            // Ensure the end with a path separator char
            outputPathRoot = Configuration.ResultOutputPath.ForceEnd(Path.DirectorySeparatorChar);

            // Check the sub-folder logging mode, and setup the root output accordingly
            switch (Configuration.LogSubfolderMode) {
                case ConfigurationLogSubfolderModes.CreateSubFolderByTimestamp: {
                    if (Configuration.LogSubfolderMode_Timestamp_UTC) {
                        // In UTC mode a "Z" is appended after the formatted time, so a local-time
                        // run and a UTC run with the same format string get different folder
                        // names.
                        outputPathRoot += DateTime.UtcNow.ToString(Configuration.LogSubfolderMode_Timestamp_FormatString) + "Z\\";
                    } else {
                        outputPathRoot += DateTime.Now.ToString(Configuration.LogSubfolderMode_Timestamp_FormatString) + "\\";
                    }
                    break;
                }

                case ConfigurationLogSubfolderModes.AppendToCustomFolder: {
                    outputPathRoot += Configuration.LogSubfolderMode_CustomFolder_Name.ForceEnd(Path.DirectorySeparatorChar);
                    break;
                }
            }

            // Guarantees a trailing separator whichever switch branch ran, including when no
            // subfolder mode matched.
            var finalPath = outputPathRoot.ForceEnd(Path.DirectorySeparatorChar);

            // Every category path ends with a backslash so the private WriteToLog can append the
            // file name directly.
            OutputPassed = finalPath + "Passed\\";
            OutputNotTested = finalPath + "Not_tested\\";
            OutputTesterNotFound = finalPath + "Tester_not_found\\";
            OutputFailed = finalPath + "Failed\\";
            OutputExecptionAtDiscoverTime = finalPath + "Exceptions\\AtDiscoverTime\\";
            OutputExecptionAtTestTime = finalPath + "Exceptions\\AtTestTime\\";
            OutputSkippedDueToTimeout = finalPath + "Skipped\\Timeout\\";
            OutputSkippedRequested = finalPath + "Skipped\\Requested\\";
            if (!Directory.Exists(outputPathRoot)) {
                Directory.CreateDirectory(outputPathRoot);
            }
        }

        /// <summary>
        /// Flattens the item's full path into one file name, e.g. C:\data\a.zip becomes
        /// C--data-a.zip.log, so logs for items in different folders can share one outcome folder.
        /// </summary>
        private string getOutputFileName(FileInfo FileInfo) => FileInfo.FullName.Replace(":", "-").Replace("\\", "-") + ".log";

        private string getOutputFileName(DirectoryInfo DirectoryInfo) => DirectoryInfo.FullName.Replace(":", "-").Replace("\\", "-") + ".log";

        /// <summary>
        /// Each value is written with Append and then followed by a line break, so every label and
        /// value sits on its own line; no line break follows the stack trace.
        /// </summary>
        private string GetContent(Exception ex) {
            var sb = new StringBuilder();
            sb.AppendLine("Exception type:");
            sb.Append(ex.GetType().FullName);
            sb.AppendLine();

            sb.AppendLine("Message:");
            sb.Append(ex.Message);
            sb.AppendLine();

            sb.AppendLine("StackTrace:");
            sb.Append(ex.StackTrace);

            return sb.ToString();
        }

        /// <summary>
        /// Only the two exception types have dedicated folders; any other type writes an empty log
        /// named after the file into the root folder.
        /// </summary>
        public void WriteToLog(LogTypes LogType, FileInfo FileInfo, Exception ex) {
            string OutputFileName;
            string OutputFolder;
            string Content;

            switch (LogType) {
                case LogTypes.ExceptionAtDiscoverTime: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputExecptionAtDiscoverTime;
                    Content = GetContent(ex);
                    break;
                }
                case LogTypes.ExceptionAtTestTime: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputExecptionAtTestTime;
                    Content = GetContent(ex);
                    break;
                }
                default: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = outputPathRoot;
                    Content = string.Empty;
                    break;
                }
            }

            // The event is raised for every log type, and before the write, so listeners learn of
            // the exception even if writing the log then fails and FireCouldNotWrite is raised as
            // well.
            eventChannel.FireExceptionLogged(LogType, ex);
            WriteToLog(LogType, OutputFolder, OutputFileName, Content, FileInfo);
        }

        /// <summary>
        /// Same routing as the FileInfo overload, with the log name built from the directory's full
        /// path.
        /// </summary>
        public void WriteToLog(LogTypes LogType, DirectoryInfo DirectoryInfo, Exception ex) {
            string OutputFileName;
            string OutputFolder;
            string Content;

            switch (LogType) {
                case LogTypes.ExceptionAtDiscoverTime: {
                    OutputFileName = getOutputFileName(DirectoryInfo);
                    OutputFolder = OutputExecptionAtDiscoverTime;
                    Content = GetContent(ex);
                    break;
                }
                case LogTypes.ExceptionAtTestTime: {
                    OutputFileName = getOutputFileName(DirectoryInfo);
                    OutputFolder = OutputExecptionAtTestTime;
                    Content = GetContent(ex);
                    break;
                }
                default: {
                    OutputFileName = getOutputFileName(DirectoryInfo);
                    OutputFolder = outputPathRoot;
                    Content = string.Empty;
                    break;
                }
            }

            eventChannel.FireExceptionLogged(LogType, ex);
            WriteToLog(LogType, OutputFolder, OutputFileName, Content, DirectoryInfo);
        }

        /// <summary>
        /// Maps each outcome to its folder and writes the caller's text unchanged, except for
        /// NonTestable; unlike the exception overloads, no event is raised here.
        /// </summary>
        public void WriteToLog(LogTypes LogType, FileInfo FileInfo, string Content) {
            string OutputFileName;
            string OutputFolder;

            switch (LogType) {
                case LogTypes.Passed: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputPassed;
                    break;
                }
                case LogTypes.Failed: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputFailed;
                    break;
                }
                case LogTypes.NotTested: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputNotTested;
                    break;
                }
                case LogTypes.SkippedDueToTimeout: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputSkippedDueToTimeout;
                    break;
                }
                case LogTypes.SkippedOnRequest: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputSkippedRequested;
                    break;
                }
                case LogTypes.NonTestable: {
                    // All non-testable items share a single file in the root instead of getting
                    // one log each.
                    OutputFileName = "Non_testable.log";
                    OutputFolder = outputPathRoot;
                    // The private writer appends for this type, so the line break keeps each
                    // call's entry on its own line.
                    Content = Content + "\r\n";
                    break;
                }
                case LogTypes.TesterNotFound: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = OutputTesterNotFound;
                    break;
                }
                default: {
                    OutputFileName = getOutputFileName(FileInfo);
                    OutputFolder = outputPathRoot;
                    break;
                }
            }

            WriteToLog(LogType, OutputFolder, OutputFileName, Content, FileInfo);
        }

        /// <summary>
        /// ItemBeingLogged is used only to describe the failure in the CouldNotWrite event; it
        /// plays no part in the path or content.
        /// </summary>
        private void WriteToLog(LogTypes LogType, string OutputFolder, string OutputFileName, string Content, object ItemBeingLogged) {
            try {
                if (!Directory.Exists(OutputFolder)) {
                    Directory.CreateDirectory(OutputFolder);
                }

                // Append for the shared Non_testable log; every other type overwrites, so writing
                // the same item again into the same root replaces its earlier log.
                if (LogType == LogTypes.NonTestable) {
                    File.AppendAllText(OutputFolder + OutputFileName, Content);
                } else {
                    File.WriteAllText(OutputFolder + OutputFileName, Content);
                }
            } catch (Exception ex) {
                // Any exception from creating the folder or writing the file is caught and passed
                // on with the full path and the content that was lost.
                eventChannel.FireCouldNotWrite(LogType, OutputFolder + OutputFileName, Content, ItemBeingLogged, ex);
            }
        }
    }
}
