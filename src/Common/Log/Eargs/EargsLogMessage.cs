/*
 * Carries one entry to OnLogMessageEvent subscribers; Message holds the whole formatted line, with
 * timestamp, level and tag, not only the caller's text.
 */
using System;

namespace AlleRel.Common.Log.Eargs
{
    /// <summary>
    /// 日志事件参数：Key为日志级别（Debug、Info、Warn、Error、Fatal），Message为日志内容
    /// </summary>
    public class EargsLogMessage : EventArgs
    {
        public EargsLogMessage(string key, string message)
        {
            Key = key;
            Message = message;
        }

        public string Key { get; private set; }

        public string Message { get; private set; }
    }
}
