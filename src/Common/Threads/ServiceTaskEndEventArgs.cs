/*
 * Names the task whose Run has ended, for OnServiceTaskEndHandler subscribers.
 */
using System;

namespace AlleRel.Common.Threads
{
    /// <summary>
    /// 任务结束事件参数
    /// </summary>
    public class ServiceTaskEndEventArgs : EventArgs
    {
        public ServiceTaskEndEventArgs(string taskName)
        {
            TaskName = taskName;
        }

        public string TaskName { get; private set; }
    }
}
