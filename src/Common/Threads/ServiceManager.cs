/*
 * A lazily created singleton that holds the one ServiceExecutor every caller shares.
 */
namespace AlleRel.Common.Threads
{
    /// <summary>
    /// 服务任务管理
    /// </summary>
    public class ServiceManager
    {
        private static ServiceManager instance;

        public static ServiceManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServiceManager();
                }
                return instance;
            }
        }

        private ServiceManager()
        {
            CurrentExecutor = new ServiceExecutor();
        }

        public ServiceExecutor CurrentExecutor { get; private set; }

        public bool IsTaskRunning(string taskName)
        {
            IServiceTask task = CurrentExecutor.GetTaskByName(taskName);
            // True only between a successful StartTask and the end of Run. It turns false at once
            // after CancelTask, even while the thread still finishes its last round, and an
            // unknown name gives false.
            return task != null && task.IsRunning && !task.IsCanceled;
        }
    }
}
