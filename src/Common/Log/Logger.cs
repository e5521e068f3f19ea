/*
 * Turns every log call into one line "time [level] tag : message" and passes it synchronously to
 * OnLogMessageEvent subscribers. It then queues the line for FileRecordTask when the level number
 * is at most the threshold and ShutDown has not been called. The static helpers share the lazily
 * created Instance, so the threshold and the shutdown flag hold for every caller.
 * ReadConfiguration loads the threshold from LogLevel, and Init clears the shutdown flag.
 */
using System;
using AlleRel.Common.Log.Eargs;
using AlleRel.FileInterface;

namespace AlleRel.Common.Log
{
    /// <summary>
    /// 日志服务：每条日志都触发OnLogMessageEvent，并按LogLevel（1 Error，2 Warn，3 Debug，4 Info，Fatal总是）
    /// 排入FileRecordTask的队列，由FileManager写入文件。
    /// </summary>
    public class Logger
    {
        private static Logger instance;

        public static Logger Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Logger();
                }
                return instance;
            }
        }

        public event EventHandler<EargsLogMessage> OnLogMessageEvent;

        /// <summary>
        /// Until ReadConfiguration runs, 4 lets every level reach the file; with LogLevel 1, Warn
        /// (2) fails 2 &lt;= 1, so only Error and Fatal (0) are written.
        /// </summary>
        private int logLevel = 4;

        private bool isShutDown = false;

        private Logger()
        {
        }

        public void Init()
        {
            isShutDown = false;
        }

        public void ReadConfiguration()
        {
            logLevel = ConfigHelper.GetConfigInt("LogLevel");
        }

        public void ShutDown()
        {
            isShutDown = true;
        }

        public static void LogDebug(string tag, string msg)
        {
            Instance.Log("Debug", 3, tag, msg);
        }

        public static void LogInfo(string tag, string msg)
        {
            Instance.Log("Info", 4, tag, msg);
        }

        public static void LogWarn(string tag, string msg)
        {
            Instance.Log("Warn", 2, tag, msg);
        }

        public static void LogError(string tag, string msg)
        {
            Instance.Log("Error", 1, tag, msg);
        }

        public static void LogFatal(string tag, string msg)
        {
            Instance.Log("Fatal", 0, tag, msg);
        }

        private void Log(string key, int level, string tag, string msg)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + " [" + key + "] " + tag + " : " + msg;
            // Read once into a local so that a subscriber removed on another thread between the
            // check and the call cannot make the call hit null.
            var handler = OnLogMessageEvent;
            if (handler != null)
            {
                try
                {
                    handler(this, new EargsLogMessage(key, line));
                }
                catch (Exception)
                {
                    // 日志显示失败不能影响调用方
                }
            }
            if (!isShutDown && level <= logLevel)
            {
                FileRecordTask.OfferFileRecord(new FileRecordInfo { Key = key, Msg = line });
            }
        }
    }
}
