namespace AlleRel.Common.Threads
{
    /// <summary>
    /// 服务任务执行者
    /// </summary>
    public interface IServiceExecutor
    {
        /// <summary>
        /// 执行器执行一个任务
        /// </summary>
        /// <param name="task">任务对象</param>
        /// <returns>返回执行结果</returns>
        int Execute(IServiceTask task);
    }
}
