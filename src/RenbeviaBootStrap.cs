/*
 * A singleton that runs program startup and shutdown in a fixed order. Init deletes old or
 * oversized log files, reads each component's configuration, starts the print service task, then
 * initializes the server components. ShutDown closes those components and then cancels the print
 * task. The configuration read and the task start each append a RenbeviaInitInfo to ListInitInfo
 * when they succeed. Only the log cleanup and the configuration read catch their own exceptions. A
 * failure while starting the task or initializing components goes up to whoever called Init.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using AlleRel.Common;
using AlleRel.Common.Log;
using AlleRel.FileInterface;
using AlleRel.Transaction;
using AlleRel.Transaction.Impl;
using AlleRel.Database;
using AlleRel.Bussiness;
using AlleRel.Common.Threads;
using AlleRel.MessageClient;
using AlleRel.HttpClient;
using Newtonsoft.Json.Linq;

namespace AlleRel
{
    public class RenbeviaBootStrap
    {
        private static RenbeviaBootStrap instance;

        public static RenbeviaBootStrap Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RenbeviaBootStrap();
                }

                return instance;
            }
        }

        /// <summary>
        /// Init only appends to this list, so calling Init a second time adds a second set of
        /// entries.
        /// </summary>
        public List<RenbeviaInitInfo> ListInitInfo = new List<RenbeviaInitInfo>();

        private RenbeviaBootStrap()
        {
        }

        /// <summary>
        /// Configuration is read before StartWorkThreads and InitServerInstances, so those steps
        /// work with values already loaded. A failed configuration read is only logged, and the
        /// later steps still run.
        /// </summary>
        public void Init()
        {
            //清理过期或过大的日志文件
            clearLogFile();
            //先读取配置文件，初始化参数
            ReadConfiguration();
            //启动工作线程
            StartWorkThreads();
            //服务器实例
            InitServerInstances();
            //服务器时间戳Handler
            InitServerTimeTickHandler();

        }

        private void InitServerTimeTickHandler()
        {
        }

        private static void InitServerInstances()
        {
            //服务器-日志服务
            Logger.Instance.Init();

            //文件管理服务
            FileManager.Instance.Init();

            //数据访问层与交易数据库
            DbManager.Instance.Init();
            // This comes after DbManager.Instance.Init, so the CameraDbFactory passed to the
            // transaction database comes from a DbManager that has already been initialized.
            TransactionDatabase.Instance.Init(DbManager.Instance.CameraDbFactory);

            //时间戳服务
            ServerTimeTickManager.Instance.Init();

            MessageProClient.Instance.Init();

            MessageHKProClient.Instance.Init();           

            PacketInfo.Instance.Init();
        }

        private void AddInitList(string initMsg, bool initStatus)
        {
            RenbeviaInitInfo initInfo = new RenbeviaInitInfo();
            initInfo.InitMsg = initMsg;
            initInfo.InitStatus = initStatus;

            RenbeviaBootStrap.Instance.ListInitInfo.Add(initInfo);
        }

        /// <summary>
        /// 启动工作线程
        /// </summary>
        private void StartWorkThreads()
        {

            // Only a return value of 0 from Execute adds a success entry. Any other value leaves
            // nothing in ListInitInfo, and startup goes on.
            if (ServiceManager.Instance.CurrentExecutor.Execute(new RunningServicePrintTask()) == 0)
            {
                AddInitList("打印线程任务开启成功", true);
            }
        }

        private void clearLogFile() {

            try
            {
                // The path is relative to the process's current working directory. If the Log
                // folder does not exist, GetFiles throws and the catch below skips the whole
                // cleanup.
                DirectoryInfo folder = new DirectoryInfo(Environment.CurrentDirectory + "\\Log");

                ArrayList del = new ArrayList();

                foreach (FileInfo file in folder.GetFiles("*.txt"))
                {
                    DateTime nowTime = DateTime.Now;

                    DateTime creationTime = file.CreationTime;

                    // Duration makes the age non-negative, so a file whose creation time is in the
                    // future is judged by how far that time is from now.
                    TimeSpan age = nowTime.Subtract(creationTime).Duration();

                    // Days counts whole days, so a file must be at least 31 days old. The Contains
                    // checks keep a file that is both old and large from being queued twice.
                    if (age.Days > 30 && !del.Contains(file.FullName))
                    {
                        del.Add(file.FullName);
                    }

                    // Integer division by 1048576 (one MiB) drops the remainder. A 21,500,000-byte
                    // file gives 20 and is kept, while a 22,020,096-byte file gives 21 and is
                    // deleted.
                    if ((file.Length / 1048576) > 20 && !del.Contains(file.FullName))
                    {
                        del.Add(file.FullName);
                    }

                }

                // Files are deleted only after the listing is finished. If one Delete throws, the
                // files already deleted stay deleted and the rest are left in place.
                foreach (var filePath in del)
                {
                    File.Delete((string)filePath);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void ReadConfiguration()
        {
            // One try covers every reader, so if one throws, the readers after it are skipped and
            // no success entry is added. RenbeviaParams.ReadConfiguration catches its own
            // exceptions, so its failures do not stop this chain.
            try
            {
                Logger.Instance.ReadConfiguration();
                RenbeviaParams.Instance.ReadConfiguration();
                DbManager.Instance.ReadConfiguration();
                TransactionDatabase.Instance.ReadConfiguration();
                ServerTimeTickManager.Instance.ReadConfiguration();
                MessageProClient.Instance.ReadConfiguration();
                MessageProSerialPort.Instance.ReadConfiguration();
                MessageHKProClient.Instance.ReadConfiguration();

                AddInitList("读取配置文件成功", true);
            }
            catch (Exception ex)
            {
                Logger.LogError("ServerInitializer", "【ServerInit】： 配置文件载入失败! 程序将自动退出，异常信息 : " + ex.Message);
            }
        }

        public void ShutDown()
        {
            //服务器实例
            ShutDownServerInstance();
            //服务器工作等资源
            ShutDownServiceTasks();
        }

        /// <summary>
        /// The transaction database is closed before DbManager, which is the reverse of the order
        /// they were initialized in.
        /// </summary>
        private void ShutDownServerInstance()
        {

            //交易数据库管理
            TransactionDatabase.Instance.ShutDown();

            //数据访问层管理
            DbManager.Instance.ShutDown();
 
            //时间戳管理
            ServerTimeTickManager.Instance.ShutDown();

            PacketInfo.Instance.ShutDown();
            //日志打印管理
            Logger.Instance.ShutDown(); 

            HttpProClient.Instance.ShutDown();
            FileManager.Instance.ShutDown();
        }

        //关闭所有的服务线程
        private void ShutDownServiceTasks()
        {
            // The print task is cancelled by name only when the service manager reports it as
            // running. If the lookup returns null, nothing is cancelled.
            if (ServiceManager.Instance.IsTaskRunning(RunningServicePrintTask.TASK_NAME))
            {
                IServiceTask task = ServiceManager.Instance.CurrentExecutor.GetTaskByName(RunningServicePrintTask.TASK_NAME);
                if (task != null)
                {
                    task.CancelTask(); 
                }
            }
        }

    }
}
