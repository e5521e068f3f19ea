/*
 * Writes log lines into four text files under ./Log: debug, error, sort request and dropped
 * result, flushing after every line. Init first hands a FileRecordTask to the service executor
 * and, only if that returns 0, creates the directories, opens the writers and logs their full
 * paths; any other return value goes straight to ShutDown. When a file is opened and its creation
 * date differs from today, it is first copied to a dated archive name and deleted, so each day
 * starts a fresh file. A writer stays null when opening fails, and every write method then skips
 * it silently. The single instance is created on first access.
 */
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using System;
using System.IO;

namespace AlleRel.FileInterface
{
    public class FileManager
    {
        /// <summary>
        /// Paths are relative, so all files land under the process's working directory.
        /// </summary>
        private const string LOG_ROOT_DIRECTORY = @"./Log/";
        private const string LOG_SORT_REQUEST_DIRECTORY = @"./Log/SortRequest/";
        private const string LOG_DROPPED_RESULT_DIRECTORY = @"./Log/DroppedResult/";
        private const string LOG_DEBUG_FILE_NAME = "log_debug.txt";
        private const string LOG_ERROR_FILE_NAME = "log_error.txt";
        private const string LOG_SORT_REQUEST_FILE_NAME = "sort_request.txt";
        private const string LOG_DROPPED_RESULT_FILE_NAME = "dropped_result.txt";

        private const string LOG_DEBUG_FILE_NAME_PREFIX = "log_debug";
        private const string LOG_ERROR_FILE_NAME_PREFIX = "log_error";
        private const string LOG_SORT_REQUEST_FILE_NAME_PREFIX = "sort_request";
        private const string LOG_DROPPED_RESULT_FILE_NAME_PREFIX = "dropped_result";

        /// <summary>
        /// Created on first access through Instance; the constructor is private, so this is the
        /// only instance.
        /// </summary>
        private static FileManager instance;
        public static FileManager Instance
        {
            get
            {
                if (instance == null) {
                    instance = new FileManager();
                }
                return instance;
            }
        }
        /// <summary>
        /// These objects are built when the instance is constructed, so relative paths resolve
        /// against the working directory at that moment.
        /// </summary>
        private DirectoryInfo currentDirectory = new DirectoryInfo(".");
        private DirectoryInfo logRootDirectory = new DirectoryInfo(LOG_ROOT_DIRECTORY);
        private DirectoryInfo sortRequestDirectory = new DirectoryInfo(LOG_SORT_REQUEST_DIRECTORY);
        private DirectoryInfo droppedResultDirectory = new DirectoryInfo(LOG_DROPPED_RESULT_DIRECTORY);

        private FileInfo logDebugFile = new FileInfo(LOG_ROOT_DIRECTORY + LOG_DEBUG_FILE_NAME);
        private FileInfo logErrorFile = new FileInfo(LOG_ROOT_DIRECTORY + LOG_ERROR_FILE_NAME);
        private FileInfo sortRequestFile = new FileInfo(LOG_SORT_REQUEST_DIRECTORY + LOG_SORT_REQUEST_FILE_NAME);
        private FileInfo droppedResultFile = new FileInfo(LOG_DROPPED_RESULT_DIRECTORY + LOG_DROPPED_RESULT_FILE_NAME);

        /// <summary>
        /// Each writer stays null until Init's checks open it, and becomes null again if opening
        /// fails.
        /// </summary>
        private StreamWriter debugStream = null;
        private StreamWriter errorStream = null;
        private StreamWriter sortRequestStream = null;
        private StreamWriter droppedResultStream = null;
        private FileManager()
        {
           
        }

        public void Init()
        {
            try
            {
                // A return of 0 is treated as success; any other value stops Init before any file
                // is opened.
                int retVal = ServiceManager.Instance.CurrentExecutor.Execute(new FileRecordTask());
                if (retVal != 0)
                {
                    ShutDown();
                    return;
                }
                // Directories and writers are prepared before their paths are printed; an
                // exception here skips the printing and is logged below.
                CheckAllFileDirectory();
                PrintDirectoryInfo();
            }
            catch (Exception ex)
            {
                Logger.LogError("FileManager.Init", "【FileInterface】：  FileManager Init Failed : " + ex.Message);
                return;
            }
        }
        public void ReadConfiguration()
        {
            try
            {
               
            }
            catch (Exception ex)
            {
               
                Logger.LogError("FileManager.ReadConfiguration", "【FileInterface】：  FileManager Read Configuration Failed : " + ex.Message);
                return;
            }
        }

        public void ShutDown()
        {
            try
            {
                // Cancels the background record task first, then closes the writers.
                if (ServiceManager.Instance.IsTaskRunning(FileRecordTask.TASK_NAME)) {
                    var fileRecordTask = ServiceManager.Instance.CurrentExecutor.GetTaskByName(FileRecordTask.TASK_NAME);
                    if (fileRecordTask != null) {
                        fileRecordTask.CancelTask();
                    }
                }
                // The writers close in this order; an exception from any one, including a writer
                // that was never opened, is caught below and the writers after it are not closed.
                debugStream.Close();
                errorStream.Close();
                sortRequestStream.Close();
                droppedResultStream.Close();

            }
            catch (Exception ex)
            {
                Logger.LogError("FileManager.ShutDown", "【FileInterface】：  FileManager ShutDown Failed : " + ex.Message);
                return;
            }
        }

        public void PrintDirectoryInfo()
        {
            Logger.LogDebug("PrintDirectoryInfo", "【FileInterface】： Server Root Directory : {" + currentDirectory.FullName + "} ");
            Logger.LogDebug("PrintDirectoryInfo", "【FileInterface】： Log Root Directory : {" + logRootDirectory.FullName + "} ");
            Logger.LogDebug("PrintDirectoryInfo", "【FileInterface】： SortRequest Root Directory : {" + sortRequestDirectory.FullName + "} ");
            Logger.LogDebug("PrintDirectoryInfo", "【FileInterface】： DroppedResult Directory : {" + droppedResultDirectory.FullName + "} ");
          
        }

        /// <summary>
        /// The key is not used; each message becomes one line, flushed at once so it is on disk
        /// even if the process ends abruptly.
        /// </summary>
        public void WriteSortInfoMessage(string msgKey,string msg)
        {
            if (sortRequestStream != null) {
                sortRequestStream.WriteLine(msg);
                sortRequestStream.Flush();
            }
        }

        public void WritePackageOffMessage(string msgKey, string msg)
        {
            if (droppedResultStream != null) {
                droppedResultStream.WriteLine(msg);
                droppedResultStream.Flush();
            }
        }
        /// <summary>
        /// Keys must match exactly, case included; unknown keys are dropped. Warn goes to the debug
        /// file, Fatal to the error file, and Info is discarded because its writer method does
        /// nothing.
        /// </summary>
        public void WriteLogMessage(string msgKey,string msg)
        {
            switch (msgKey) {
                case "Info":
                    DoWriteInfoMessage(msg);
                    break;
                case "Debug":
                    DoWriteDebugMessage(msg);
                    break;
                case "Warn":
                    DoWriteWarnMessage(msg);
                    break;
                case "Error":
                    DoWriteErrorMessage(msg);
                    break;
                case "Fatal":
                    DoWriteErrorMessage(msg);
                    break;
            }
                
        }

        private void DoWriteWarnMessage(string msg)
        {
            if (debugStream != null) {
                debugStream.WriteLine(msg);
                debugStream.Flush();
            }
        }
        private void DoWriteInfoMessage(string msg)
        {
        }

        private void DoWriteErrorMessage(string msg)
        {
            
            if (errorStream != null) {
                errorStream.WriteLine(msg);
                errorStream.Flush();
            }
        }

        private void DoWriteDebugMessage(string msg)
        {
            if (debugStream != null) {
                debugStream.WriteLine(msg);
                debugStream.Flush();
            }
           
        }

        private void CheckAllFileDirectory()
        {
            // The log root is prepared first; the two subdirectories sit beneath it.
            CheckLogRootDirectory();
            CheckSortRequestDirectory();
            CheckDroppedResultDirectory();
        }

        private void CheckSortRequestDirectory()
        {
            // DirectoryInfo.Create also creates missing parent directories, so this works even if
            // the log root failed to be created.
            if (!sortRequestDirectory.Exists) {
                sortRequestDirectory.Create();
            }
            CheckSortRequestFile();
        }

        private void CheckDroppedResultDirectory()
        {
            if (!droppedResultDirectory.Exists) {
                droppedResultDirectory.Create();
            }
            CheckDroppedResultFile();
        }

        private void CheckLogRootDirectory()
        {
            // Only this check catches IOException; exceptions from the other two checks propagate
            // to Init's catch, leaving the later writers null.
            try
            {

                if (!logRootDirectory.Exists)
                {
                    logRootDirectory.Create();
                }
                CheckLogDebugFile();
                CheckLogErrorFile();
            }
            catch (IOException ex)
            {
                Logger.LogError("CheckLogRootFiles", "【FileInterface】： " + ex.Message);
                
            }
        }


        private void CheckLogDebugFile()
        {
            debugStream = DoCheckFile(logDebugFile, LOG_ROOT_DIRECTORY, LOG_DEBUG_FILE_NAME_PREFIX);  
        }

        private void CheckLogErrorFile()
        {
            errorStream = DoCheckFile(logErrorFile, LOG_ROOT_DIRECTORY,LOG_ERROR_FILE_NAME_PREFIX);
        }

        private void CheckSortRequestFile()
        {
            sortRequestStream = DoCheckFile(sortRequestFile, LOG_SORT_REQUEST_DIRECTORY, LOG_SORT_REQUEST_FILE_NAME_PREFIX);
        }

        private void CheckDroppedResultFile()
        {
            droppedResultStream = DoCheckFile(droppedResultFile, LOG_DROPPED_RESULT_DIRECTORY, LOG_DROPPED_RESULT_FILE_NAME_PREFIX);
        }
        /// <summary>
        /// Returns an open writer for the file, archiving yesterday's content first, or null when
        /// the FileInfo is null or any step throws.
        /// </summary>
        private StreamWriter DoCheckFile(FileInfo fileInfo,string directoryName,string fileNamePrefix)
        {
            StreamWriter fileStream = null;
            
            try {
                if (fileInfo == null) {
                    return fileStream;
                }
                if (!fileInfo.Exists)
                {
                    fileStream = fileInfo.CreateText();
                }
                else {
                    // Compares culture-formatted short dates. The archive name is built from the
                    // same string split on '-', or else on '/', '.' or ' ', so it follows the machine's date order.
                    var lastDateStr = fileInfo.CreationTime.ToString("d");
                    var currentDateStr = DateTime.Now.ToString("d");
                    // Dates are compared as formatted strings, so any difference in the short date
                    // triggers archiving.
                    if (!lastDateStr.Equals(currentDateStr)) {
                        string[] dateArray;
                        // The archive postfix uses today's date, not the file's creation date; a
                        // short date formatted as yyyy-MM-dd turns log_debug.txt into
                        // log_debug_yyyy_MM_dd.txt.
                        if (currentDateStr.Contains("-")) {
                            dateArray = currentDateStr.Split('-');
                        }
                        else {
                            dateArray = currentDateStr.Split(new char[] { '/', '.', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        // A date string that splits into fewer than three parts throws here, and
                        // the catch returns a null writer.
                        string postFix = "_" + dateArray[0] + "_" + dateArray[1] + "_" + dateArray[2] + ".txt";
                        var historyFileInfo = new FileInfo(directoryName + fileNamePrefix + postFix);
                        // If an archive with today's name already exists, the current file is kept
                        // and appended to instead.
                        if (!historyFileInfo.Exists)
                        {
                            // Copy then delete, so the content survives if the delete throws.
                            fileInfo.CopyTo(directoryName + fileNamePrefix + postFix);
                            fileInfo.Delete();
                            // File.Delete does not throw when the file is already gone.
                            File.Delete(fileInfo.FullName);
                        }
                    }
                    // Appends when the file is still present, otherwise starts a new empty one.
                    if (fileInfo.Exists)
                    {
                        fileStream = fileInfo.AppendText();
                    }
                    else {
                        fileStream = fileInfo.CreateText();
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Failures go to the console, not to Logger.
                Console.WriteLine(ex.Message);
                fileStream = null;
            }
            return fileStream;
        }
     }
}
