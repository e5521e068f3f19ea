/*
 * Turns a subclass's hooks into a cancellable loop: ServiceExecutor calls StartTask first, then
 * runs Run on the task's own thread. The two volatile flags are the state shared between that
 * thread and the callers of CancelTask or IsRunning. Volatile makes a cancel set on another thread
 * visible at the loop's next check.
 */
using System;
using System.Diagnostics;
using AlleRel.Common.Log;

namespace AlleRel.Common.Threads
{
    /// <summary>
    /// 服务任务的基类：StartTask调用PreparedTask，Run在执行器的线程上反复调用ExecuteTask直到CancelTask，
    /// 然后调用CleanTask并触发任务结束事件
    /// </summary>
    public abstract class ServiceTaskAdapter : IServiceTask
    {
        private volatile bool isRunning = false;

        private volatile bool isCanceled = false;

        public event EventHandler<ServiceTaskEndEventArgs> OnServiceTaskEndHandler;

        public bool IsRunning
        {
            get { return isRunning; }
        }

        public bool IsCanceled
        {
            get { return isCanceled; }
        }

        public abstract int PreparedTask();

        public abstract void ExecuteTask();

        public abstract int CleanTask();

        public abstract void TaskExecutedWatch(Stopwatch watch);

        public abstract string GetTaskName();

        public abstract void SetTaskName(string taskName);

        /// <summary>
        /// 准备成功（返回0）的任务即视为运行中，直到Run结束
        /// </summary>
        public int StartTask()
        {
            // Clearing the cancel flag first lets a task that was cancelled be started again.
            isCanceled = false;
            int result = PreparedTask();
            isRunning = result == 0;
            return result;
        }

        public void Run()
        {
            try
            {
                // Cancel is checked only between rounds, so an ExecuteTask that blocks delays the
                // stop until it returns.
                while (!isCanceled)
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    ExecuteTask();
                    watch.Stop();
                    TaskExecutedWatch(watch);
                }
                // CleanTask runs only after a cancel; an exception from ExecuteTask skips it and
                // goes to the log instead.
                CleanTask();
            }
            catch (Exception ex)
            {
                Logger.LogError("ServiceTaskAdapter.Run", "【Threads】： Task " + GetTaskName() + " stopped : " + ex.Message);
            }
            finally
            {
                isRunning = false;
                EventHandlerTrigger.TriggerEvent<ServiceTaskEndEventArgs>(OnServiceTaskEndHandler, this, new ServiceTaskEndEventArgs(GetTaskName()));
            }
        }

        public int CancelTask()
        {
            isCanceled = true;
            return 0;
        }
    }
}
