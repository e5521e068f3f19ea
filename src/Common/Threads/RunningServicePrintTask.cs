/*
 * A diagnostic task: each round logs at Debug the names of the executor's tasks whose IsRunning is
 * true, then waits 60 s in 100 ms sleeps. Because each sleep rechecks IsCanceled, CancelTask ends
 * the round within about 100 ms, and shutdown does not stall for the full minute.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AlleRel.Common.Log;

namespace AlleRel.Common.Threads
{
    /// <summary>
    /// 打印线程任务：每隔一段时间把正在运行的任务名写入日志
    /// </summary>
    public class RunningServicePrintTask : ServiceTaskAdapter
    {
        public const string TASK_NAME = "CurrentTaskPrinterTask";

        private const int PRINT_INTERVAL = 60000;

        private const int SLEEP_STEP = 100;

        private string taskName = TASK_NAME;

        public override int PreparedTask()
        {
            return 0;
        }

        public override void ExecuteTask()
        {
            var names = ServiceManager.Instance.CurrentExecutor.GetTasks().Where(t => t.IsRunning).Select(t => t.GetTaskName());
            Logger.LogDebug(taskName, "【Threads】： Running tasks : " + string.Join(",", names));
            // 60000 / 100 allows at most 600 sleeps per round.
            for (int slept = 0; slept < PRINT_INTERVAL && !IsCanceled; slept += SLEEP_STEP)
            {
                Thread.Sleep(SLEEP_STEP);
            }
        }

        public override int CleanTask()
        {
            return 0;
        }

        public override void TaskExecutedWatch(Stopwatch watch)
        {
        }

        public override string GetTaskName()
        {
            return taskName;
        }

        public override void SetTaskName(string taskName)
        {
            this.taskName = taskName;
        }
    }
}
