/*
 * Tests startup, shutdown and the file log. The first test checks that RenbeviaBootStrap.Init
 * starts the print task and that a logged error reaches both event subscribers and
 * Log/log_error.txt. The second checks that an error still reaches that file when the file was
 * created two days earlier and the culture is de-DE, whose date separator is a dot. File checks
 * poll with TestWait.Until because lines are queued and written later. Each test restores the
 * shared singletons in finally, since later tests reuse them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using AlleRel;
using AlleRel.Common.Log;
using AlleRel.Common.Log.Eargs;
using AlleRel.Common.Threads;
using AlleRel.FileInterface;
using Xunit;

namespace AlleRel.Tests
{
    public class BootStrapTests
    {
        [Fact]
        public void InitStartsFileLogAndPrintTaskAndShutDownStopsThem()
        {
            var events = new List<EargsLogMessage>();
            EventHandler<EargsLogMessage> handler = (s, e) => { lock (events) events.Add(e); };
            Logger.Instance.OnLogMessageEvent += handler;
            try
            {
                RenbeviaBootStrap.Instance.Init();
                Assert.True(ServiceManager.Instance.IsTaskRunning(RunningServicePrintTask.TASK_NAME));

                string marker = "bootstrap-test-" + Guid.NewGuid();
                Logger.LogError("BootStrapTests", marker);
                // The event is raised synchronously inside LogError, so the entry can be asserted
                // without waiting, unlike the file below.
                lock (events) Assert.Contains(events, e => e.Key == "Error" && e.Message.Contains(marker));

                string errorLog = Path.Combine(Environment.CurrentDirectory, "Log", "log_error.txt");
                Assert.True(TestWait.Until(() => File.Exists(errorLog) && ReadShared(errorLog).Contains(marker)));
            }
            finally
            {
                RenbeviaBootStrap.Instance.ShutDown();
                Logger.Instance.OnLogMessageEvent -= handler;
                // ShutDown leaves Logger's shutdown flag set; Init clears it so that later tests'
                // lines reach the file again.
                Logger.Instance.Init();
            }
            Assert.False(ServiceManager.Instance.IsTaskRunning(RunningServicePrintTask.TASK_NAME));
        }

        [Fact]
        public void LogFileFromAnEarlierDayIsRolledWhenTheDateSeparatorIsADot()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string errorLog = Path.Combine(Environment.CurrentDirectory, "Log", "log_error.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(errorLog));
            File.WriteAllText(errorLog, "earlier day" + Environment.NewLine);
            // Two days back, so the file's creation date differs from today's at any time of day.
            File.SetCreationTime(errorLog, DateTime.Now.AddDays(-2));
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                FileManager.Instance.Init();

                string marker = "rolled-log-test-" + Guid.NewGuid();
                Logger.LogError("BootStrapTests", marker);
                Assert.True(TestWait.Until(() => ReadShared(errorLog).Contains(marker)));
            }
            finally
            {
                FileManager.Instance.ShutDown();
                CultureInfo.CurrentCulture = culture;
            }
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets this open succeed even while another handle has the file
            // open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
