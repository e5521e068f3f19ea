using System;

namespace AlleRel.Common.Threads
{
    /// <summary>
    /// Runs a service task and returns a status code from the implementation.
    /// </summary>
    public interface IServiceExecutor
    {
        int Execute(IServiceTask task);
    }

    /// <summary>
    /// A named, cancellable unit of work that raises an event when it ends.
    /// </summary>
    public interface IServiceTask
    {
        /// <summary>
        /// 任务结束事件
        /// </summary>
        event EventHandler<ServiceTaskEndEventArgs> OnServiceTaskEndHandler;

        /// <summary>
        /// 启动任务
        /// </summary>
        /// <returns></returns>
        int StartTask();

        /// <summary>
        /// 执行任务
        /// </summary>
        void Run();

        /// <summary>
        /// 取消任务的执行
        /// </summary>
        /// <returns></returns>
        int CancelTask();

        /// <summary>
        /// 任务是否正在运行
        /// </summary>
        bool IsRunning { get;}

        /// <summary>
        /// 任务是否被取消
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// 得到任务Name
        /// </summary>
        /// <returns></returns>
        string GetTaskName();

        /// <summary>
        /// 设置任务Name
        /// </summary>
        /// <param name="taskName"></param>
        void SetTaskName(string taskName);
    }
}
