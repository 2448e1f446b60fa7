/*
 * Decides where each test result is written and then writes it. The constructor builds a root
 * folder from the configured result path, adds an optional subfolder with a custom name or the
 * current time, derives one folder per outcome below it, and creates the root. The public
 * WriteToLog overloads map a LogTypes value to a folder and a flattened file name, then pass both
 * to the private WriteToLog. That method creates the folder, writes the content, and reports a
 * failed write through the EventChannel instead of throwing. Debug messages go to a DebugLogWriter
 * that is created under the root the first time one is added.
 */
using System;
using System.Linq;
using System.Text;
using Obdalia.ArchiveTester.Core.Extensions;
using System.IO;
using Obdalia.ArchiveTester.Core.Testers;
using Obdalia.ArchiveTester.Core.Output.Logging;
using Obdalia.ArchiveTester.Core.Models;

namespace Obdalia.ArchiveTester.Core.Output
{
    internal class OutputService
    {
        private EventChannel eventChannel { get; }

        /// <summary>
        /// Root for all output of this run; every outcome folder and the debug folder are built
        /// from it.
        /// </summary>
        private string outputPathRoot { get; set; }

        /// <summary>
        /// Each outcome folder is a path under the root that ends with a backslash, so a file name
        /// can be appended to it directly.
        /// </summary>
        public string OutputPassed { get; }
        public string OutputNotTested { get; }
        public string OutputTesterNotFound { get; }
        public string OutputFailed { get; }
        public string OutputExecptionAtDiscoverTime { get; }
        public string OutputExecptionAtTestTime { get; }
        public string OutputSkippedDueToTimeout { get; }
        public string OutputSkippedRequested { get; }

        public OutputService(EventChannel EventChannel, Configuration Configuration)
        {
            eventChannel = EventChannel;

            outputPathRoot = Configuration.ResultOutputPath.ForceEnd(Path.DirectorySeparatorChar);

            switch (Configuration.LogSubfolderMode)
            {
                case LogSubfolderModes.DoNot_create_or_use_folder: break;
                case LogSubfolderModes.CreateAndUseNewSubfolderForCurrentExecution:
                    outputPathRoot += Configuration.LogSubfolderMode_CustomFolder_Name.ForceEnd(Path.DirectorySeparatorChar);
                    break;
                // Any mode not listed falls into this timestamp case. The subfolder is named with
                // the current time in the configured format, either in UTC with a trailing Z or in
                // local time. Each run therefore gets a new folder, unless two runs produce the
                // same formatted time.
                case LogSubfolderModes.CreateAndUseNewSubfolderForCurrentExecutionWithTimestampName:
                default:
                    outputPathRoot += Configuration.LogSubfolderMode_Timestamp_UTC
                                    ? DateTime.UtcNow.ToString(Configuration.LogSubfolderMode_Timestamp_FormatString) + "Z\\"
                                    : DateTime.Now.ToString(Configuration.LogSubfolderMode_Timestamp_FormatString) + "\\"
                                    ;
                    break;
            }

            string outputPath = outputPathRoot.ForceEnd(Path.DirectorySeparatorChar);
            OutputPassed = outputPath + "Passed\\";
            OutputNotTested = outputPath + "Not_tested\\";
            OutputTesterNotFound = outputPath + "Tester_not_found\\";
            OutputFailed = outputPath + "Failed\\";
            OutputExecptionAtDiscoverTime = outputPath + "Exceptions\\AtDiscoverTime\\";
            OutputExecptionAtTestTime = outputPath + "Exceptions\\AtTestTime\\";
            OutputSkippedDueToTimeout = outputPath + "Skipped\\Timeout\\";
            OutputSkippedRequested = outputPath + "Skipped\\Requested\\";

            // Only the root is created here; each outcome folder is created by the private
            // WriteToLog when the first file is written to it.
            if (!Directory.Exists(outputPathRoot)) Directory.CreateDirectory(outputPathRoot);
        }

        /// <summary>
        /// Turns the full path into a single file name, e.g. D:\x\y.rar becomes D--x-y.rar.log.
        /// </summary>
        private string getOutputFileName(FileInfo FileInfo)
        {
            // Flattens the full path into one file name, e.g. D:\x\y.rar becomes D--x-y.rar.log and
            // /x/y.rar becomes -x-y.rar.log; AbstractTesterExec relies on the same rule.
            return FileInfo.FullName.Replace(":", "-").Replace("\\", "-").Replace("/", "-") + ".log";
        }

        /// <summary>
        /// Same flattening as the FileInfo overload, applied to the full path of a folder.
        /// </summary>
        private string getOutputFileName(DirectoryInfo DirectoryInfo)
        {
            return DirectoryInfo.FullName.Replace(":", "-").Replace("\\", "-").Replace("/", "-") + ".log";
        }

        /// <summary>
        /// Builds three sections, each a heading line followed by its value: the exception's full
        /// type name, its message and its stack trace.
        /// </summary>
        private string GetContent(Exception ex)
        {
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
        /// Logs an exception raised while handling a file. The two exception types each get their
        /// own folder, with the formatted exception as content; any other type writes an empty file
        /// in the root. The exception is announced on the event channel before the write is tried,
        /// whether or not the write then succeeds.
        /// </summary>
        public void WriteToLog(LogTypes LogType, FileInfo FileInfo, Exception ex)
        {
            string outputFileName;
            string outputFolder;
            string content;

            switch (LogType)
            {
                case LogTypes.ExceptionAtDiscoverTime:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputExecptionAtDiscoverTime;
                    content = GetContent(ex);
                    break;
                case LogTypes.ExceptionAtTestTime:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputExecptionAtTestTime;
                    content = GetContent(ex);
                    break;
                default:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = outputPathRoot;
                    content = string.Empty;
                    break;
            }

            eventChannel.FireExceptionLogged(LogType, ex);
            WriteToLog(LogType, outputFolder, outputFileName, content, FileInfo);
        }

        /// <summary>
        /// The same as the FileInfo overload, except that the file name is flattened from the path
        /// of a folder.
        /// </summary>
        public void WriteToLog(LogTypes LogType, DirectoryInfo DirectoryInfo, Exception ex)
        {
            string outputFileName;
            string outputFolder;
            string content;

            switch (LogType)
            {
                case LogTypes.ExceptionAtDiscoverTime:
                    outputFileName = getOutputFileName(DirectoryInfo);
                    outputFolder = OutputExecptionAtDiscoverTime;
                    content = GetContent(ex);
                    break;
                case LogTypes.ExceptionAtTestTime:
                    outputFileName = getOutputFileName(DirectoryInfo);
                    outputFolder = OutputExecptionAtTestTime;
                    content = GetContent(ex);
                    break;
                default:
                    outputFileName = getOutputFileName(DirectoryInfo);
                    outputFolder = outputPathRoot;
                    content = string.Empty;
                    break;
            }

            eventChannel.FireExceptionLogged(LogType, ex);
            WriteToLog(LogType, outputFolder, outputFileName, content, DirectoryInfo);
        }

        /// <summary>
        /// Writes a tool's result text to the folder for its outcome and replaces any earlier log
        /// with the same name. NonTestable works differently: all such entries share one
        /// Non_testable.log in the root, and a CRLF is added so each appended entry ends its own
        /// line.
        /// </summary>
        public void WriteToLog(LogTypes LogType, FileInfo FileInfo, string Content)
        {
            string outputFileName;
            string outputFolder;

            switch (LogType)
            {
                case LogTypes.Passed:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputPassed;
                    break;
                case LogTypes.Failed:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputFailed;
                    break;
                case LogTypes.NotTested:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputNotTested;
                    break;
                case LogTypes.SkippedDueToTimeout:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputSkippedDueToTimeout;
                    break;
                case LogTypes.SkippedOnRequest:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputSkippedRequested;
                    break;
                case LogTypes.NonTestable:
                    outputFileName = "Non_testable.log";
                    outputFolder = outputPathRoot;
                    Content += "\r\n";
                    break;
                case LogTypes.TesterNotFound:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = OutputTesterNotFound;
                    break;
                default:
                    outputFileName = getOutputFileName(FileInfo);
                    outputFolder = outputPathRoot;
                    break;
            }

            WriteToLog(LogType, outputFolder, outputFileName, Content, FileInfo);
        }

        /// <summary>
        /// Appending is used only for the shared NonTestable log; every other log is overwritten.
        /// Any exception from creating the folder or writing the file is caught and passed to
        /// FireCouldNotWrite with the target path, the content and the logged item, so a failed
        /// write does not stop the run.
        /// </summary>
        private void WriteToLog(LogTypes LogType, string OutputFolder, string OutputFileName, string Content, object ItemBeingLogged)
        {
            try
            {
                if (!Directory.Exists(OutputFolder)) Directory.CreateDirectory(OutputFolder);

                if (LogType == LogTypes.NonTestable) File.AppendAllText(OutputFolder + OutputFileName, Content);
                else File.WriteAllText(OutputFolder + OutputFileName, Content);
            }
            catch (Exception ex)
            {
                eventChannel.FireCouldNotWrite(LogType, OutputFolder + OutputFileName, Content, ItemBeingLogged, ex);
            }
        }

        /// <summary>
        /// Stays null until the first debug message. The property below creates the writer on
        /// demand, so a run that writes no debug messages never starts its timer.
        /// </summary>
        private DebugLogWriter _debugLogWriter;

        private DebugLogWriter debugLogWriter
        {
            get
            {
                if (_debugLogWriter == null)
                    _debugLogWriter = new DebugLogWriter(outputPathRoot.ForceEnd('/') + "Debug_logs\\");

                return _debugLogWriter;
            }
        }

        /// <summary>
        /// Flushes and stops the debug writer only if one was created; going through the property
        /// here would create a writer just to dispose it.
        /// </summary>
        public void DisposedebugLogWriterIfUsed()
        {
            if (_debugLogWriter != null) _debugLogWriter.Dispose();
        }

        /// <summary>
        /// Each entry is the file's full path, followed by a space and the message when a message
        /// is given.
        /// </summary>
        public void AddToDebugLog(DebugLogTypes DebugLogType, FileInfo FileInfo, string Message = "")
        {
            if (Message == string.Empty) debugLogWriter.Add(DebugLogType, FileInfo.FullName);
            else debugLogWriter.Add(DebugLogType, FileInfo.FullName + " " + Message);
        }
    }
}
