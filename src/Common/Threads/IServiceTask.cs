using System;

namespace AlleRel.Common.Threads
{
    /// <summary>
    /// 服务任务接口
    /// </summary>
    public interface IServiceTask
    {
        /// <summary>
        /// 任务完成事件
        /// </summary>
        event EventHandler<ServiceTaskEndEventArgs> OnServiceTaskEndHandler;

        /// <summary>
        /// 启动任务
        /// </summary>
        /// <returns>返回启动结果</returns>
        int StartTask();

        /// <summary>
        /// 执行任务
        /// </summary>
        void Run();

        /// <summary>
        /// 取消任务
        /// </summary>
        /// <returns>返回取消结果</returns>
        int CancelTask();

        /// <summary>
        /// 获取任务是否正在执行
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// 获取任务是否被取消
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// 获取任务名称
        /// </summary>
        /// <returns></returns>
        string GetTaskName();

        /// <summary>
        /// 设置任务名称
        /// </summary>
        /// <returns></returns>
        void SetTaskName(string taskName);
    }
}
