/*
 * Runs each task on its own background thread, which does not keep the process alive, and
 * registers the task by name in a map that is locked on every access. StartTask is called on the
 * caller's thread, and only a task whose StartTask returns 0 is registered and started. GetTasks
 * returns a copy of the map's values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AlleRel.Common.Threads
{
    /// <summary>
    /// 每个任务在自己的后台线程上运行，按任务名登记
    /// </summary>
    public class ServiceExecutor : IServiceExecutor
    {
        private readonly Dictionary<string, IServiceTask> tasks = new Dictionary<string, IServiceTask>();

        /// <summary>
        /// 任务准备成功并启动线程时返回0
        /// </summary>
        public int Execute(IServiceTask task)
        {
            if (task == null || task.StartTask() != 0)
            {
                return -1;
            }
            lock (tasks)
            {
                // A task with a name already in the map replaces the earlier entry; that entry's
                // thread keeps running but can no longer be reached by name.
                tasks[task.GetTaskName()] = task;
            }
            Thread thread = new Thread(task.Run);
            thread.IsBackground = true;
            thread.Name = task.GetTaskName();
            thread.Start();
            return 0;
        }

        public IServiceTask GetTaskByName(string taskName)
        {
            lock (tasks)
            {
                IServiceTask task;
                return tasks.TryGetValue(taskName, out task) ? task : null;
            }
        }

        public List<IServiceTask> GetTasks()
        {
            lock (tasks)
            {
                return tasks.Values.ToList();
            }
        }
    }
}
