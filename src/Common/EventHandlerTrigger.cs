/*
 * Raises an event one subscriber at a time, in GetInvocationList order, which is the order of
 * subscription. ServiceTaskAdapter.Run uses it for the task-end event, so a throwing subscriber
 * leaves only an Error log line with the args type name and the exception message.
 */
using System;
using AlleRel.Common.Log;

namespace AlleRel.Common
{
    /// <summary>
    /// 逐个调用事件的处理函数，某个处理函数抛出的异常只记录日志，其余处理函数照常执行
    /// </summary>
    public class EventHandlerTrigger
    {
        public static void TriggerEvent<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler == null)
            {
                return;
            }
            foreach (EventHandler<T> single in handler.GetInvocationList())
            {
                try
                {
                    single(sender, args);
                }
                catch (Exception ex)
                {
                    Logger.LogError("EventHandlerTrigger.TriggerEvent", "【Common】： " + typeof(T).Name + " handler failed : " + ex.Message);
                }
            }
        }
    }
}
