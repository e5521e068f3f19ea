/*
 * Carries log records from any thread to the log files through a queue. OfferFileRecord adds a
 * record to a static blocking queue shared by every instance, and ExecuteTask takes one record per
 * call and passes it to FileManager by its key. The task is named by a fixed constant, which
 * FileManager uses to find and cancel it on shutdown.
 */
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;


namespace AlleRel.FileInterface
{
    public class FileRecordInfo
    {
        public string Key { get; set; }
        public string Msg { get; set; }

    }
    public class FileRecordTask : ServiceTaskAdapter
    {
        private string taskName = TASK_NAME;
        public const string TASK_NAME = "FileRecordTask";

        /// <summary>
        /// Static and unbounded, so offers never block and records offered before the task starts
        /// wait here until taken.
        /// </summary>
        private static BlockingCollection<FileRecordInfo> fileRecordList = new BlockingCollection<FileRecordInfo>();

        /// <summary>
        /// Preparad Task ,do something
        /// </summary>
        /// <returns>Return 0 ,if task is prepared </returns>
        public override int PreparedTask()
        {
            return 0;
        }

        /// <summary>
        /// Execute the task specificly
        /// </summary>
        public override void ExecuteTask()
        {
            try
            {
                // Take blocks the task's thread until a record is available.
                var fileRecord = TakeFileRecord();
                if (fileRecord != null)
                {
                    // Only the five known keys are forwarded; they all make the same call, and any
                    // other key is dropped.
                    switch (fileRecord.Key)
                    {
                        case "Info":
                            FileManager.Instance.WriteLogMessage(fileRecord.Key, fileRecord.Msg);
                            break;
                        case "Debug":
                            FileManager.Instance.WriteLogMessage(fileRecord.Key, fileRecord.Msg);
                            break;
                        case "Warn":
                            FileManager.Instance.WriteLogMessage(fileRecord.Key, fileRecord.Msg);
                            break;
                        case "Error":
                            FileManager.Instance.WriteLogMessage(fileRecord.Key, fileRecord.Msg);
                            break;
                        case "Fatal":
                            FileManager.Instance.WriteLogMessage(fileRecord.Key, fileRecord.Msg);
                            break;
                    }

                }
                else
                {
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(TASK_NAME, "【FileInterface】： Catch an exception： " + ex.Message);
            }
        }

        /// <summary>
        /// Clean the task state
        /// </summary>
        /// <returns></returns>
        public override int CleanTask()
        {
            return 0;
        }

        public override void TaskExecutedWatch(Stopwatch watch)
        {
        }

        /// <summary>
        /// Always returns TASK_NAME; SetTaskName does not change it.
        /// </summary>
        public override string GetTaskName()
        {
            return this.taskName;
        }

        public override void SetTaskName(string taskName) {
           
        }

        public static void OfferFileRecord(FileRecordInfo fileRecord)
        {
            // Null records are ignored here, so the queue never holds null.
            if (fileRecord == null)
            {
                return;
            }
            fileRecordList.Add(fileRecord);
        }
        private static FileRecordInfo TakeFileRecord()
        {
            return fileRecordList.Take();
        }
    }
}
