/*
 * Runs the application's startup and shutdown sequence as a lazily created singleton. Init is
 * called from the Startup event and runs its steps in this order: it prunes old or large log
 * files, reads each component's configuration, starts the print service task and initializes the
 * component singletons. Steps that succeed are recorded as RenbeviaInitInfo entries in
 * ListInitInfo. ShutDown is called on Exit; it shuts the component singletons down and then
 * cancels the print task if that task is still running.
 */
using AlleRel.Bussiness;
using AlleRel.Common;
using AlleRel.Common.Log;
using AlleRel.Database;
using AlleRel.FileInterface;
using AlleRel.Transaction.Impl;
using System;
using System.Collections.Generic;
using System.IO;
using Logger = AlleRel.Common.Log.Logger;
using AlleRel.Common.Threads;

namespace AlleRel
{
    //系统启动(启动了很多所需要的线程等)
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
        /// This list is the startup record; only the success paths shown here add entries, and they
        /// add them with status true.
        /// </summary>
        public List<RenbeviaInitInfo> ListInitInfo = new List<RenbeviaInitInfo>();
        
       
            private RenbeviaBootStrap()
        {

        }

       // 在窗口出现之前开始加载的APP *
        public void Init()
        {
           
            // Old logs are pruned first, before the logger is configured or initialized.
            clearLogFile();
            // Configuration is read before InitServerInstances, so each component's
            // ReadConfiguration comes before its Init. If reading fails, the error is logged and
            // Init still continues with the next steps.
            ReadConfiguration();
            StartWorkThreads();
            InitServerInstances();
            InitServerTimeTickHandler();
        }

        private void InitServerTimeTickHandler()
        {
        }

        private static void InitServerInstances()
        {
          
                Logger.Instance.Init();
                
                FileManager.Instance.Init();
                ServerTimeTickManager.Instance.Init();

                MessageClient.MessageProClient.Instance.Init();

                PacketInfo.Instance.Init();

        }
        private void AddInitList(string initMsg, bool initStatus)
        {
            RenbeviaInitInfo info = new RenbeviaInitInfo();
            info.InitMsg = initMsg;
            info.InitStatus = initStatus;
            // Instance is this same object, because the constructor is private and only the
            // singleton getter creates one.
            Instance.ListInitInfo.Add(info);
        }
        private void StartWorkThreads()
        {
            
                //开启打印线程
            
                if (ServiceManager.Instance.CurrentExecutor.Execute(new RunningServicePrintTask()) == 0)
                {
                    // A return of 0 from Execute is treated as success; any other result adds no
                    // entry to ListInitInfo.
                    this.AddInitList("打印线程任务开启成功",true);
                }
           
          
        }

        private void clearLogFile()
        {
            try
            {
                // The Log folder is looked up under the current working directory. If the folder
                // does not exist, GetFiles throws and the empty catch ends the cleanup silently.
                string path = Environment.CurrentDirectory + "\\Log";
                var directory = new DirectoryInfo(path);
                var files = directory.GetFiles("*.txt");
                var arrayList = new System.Collections.ArrayList();
                foreach (var file in files)
                {
                    DateTime currentTime = DateTime.Now;
                    DateTime fileCreateTime = file.CreationTime;
                    // Duration makes the age absolute, so a creation time in the future also
                    // counts. Days truncates, so a file 30 days and 23 hours old gives 30 and is
                    // kept.
                    var tsp = currentTime.Subtract(fileCreateTime).Duration();
                    int days = tsp.Days;
                    if (days > 30)
                    {
                        if (!arrayList.Contains(file.FullName))
                        {
                            arrayList.Add(file.FullName);
                        }
                       
                    }

                    long length = file.Length;
                    // Integer division by 1,048,576 floors the size to whole megabytes: a 20.9 MB
                    // file gives 20 and is kept, while a 21 MB file gives 21 and is deleted.
                    long lengthResult = length / (1024 * 1024);
                    if (lengthResult > 20)
                    {
                        // The Contains check stops a file that is both over 30 days old and over
                        // 20 MB from being listed twice.
                        if (!arrayList.Contains(file.FullName))
                        {
                            arrayList.Add(file.FullName);
                        }
                    }
                }

                // Files are deleted only after the scan has finished. An error on any one file
                // jumps to the catch and skips the remaining deletes.
                foreach (var file in arrayList)
                {
                    System.IO.File.Delete((string) file);
                }
            }

            catch (Exception ex)
            {
            }
        }

        // 读取app配置文件参数
        private void ReadConfiguration()
        {
            try
            {
              
                    Logger.Instance.ReadConfiguration();
                    RenbeviaParams.Instance.ReadConfiguration();

                    
                    DbManager.Instance.ReadConfiguration();
                    TransactionDatabase.Instance.ReadConfiguration();
                    ServerTimeTickManager.Instance.ReadConfiguration();
                 
                    MessageClient.MessageProClient.Instance.ReadConfiguration();
                    MessageClient.MessageProSerialPort.Instance.ReadConfiguration();
               
                // This line is reached only if every ReadConfiguration call above returned without
                // throwing.
                AddInitList("读取配置文件成功",true);
            }
            catch (Exception e)
            {
                 Logger.LogError("ServerInitializer", "【ServerInit】： 配置文件载入失败! 程序将自动退出，异常信息 : " + e.Message);
            }
        }

        public void ShutDown()
        {
            // The component instances are shut down before the print task is cancelled.
            ShutDownServerInstance();
            ShutDownServiceTasks();
        }

        private void ShutDownServerInstance()
        {
       

            TransactionDatabase.Instance.ShutDown();
            DbManager.Instance.ShutDown();
            ServerTimeTickManager.Instance.ShutDown();
            PacketInfo.Instance.ShutDown();
            Logger.Instance.ShutDown();
            HttpClient.HttpProClient.Instance.ShutDown();
            FileManager.Instance.ShutDown();
          
        }

        private void ShutDownServiceTasks()
        {
            // The task is looked up by name, and CancelTask is called only when the manager
            // reports the task as running and the lookup also finds it.
            if (ServiceManager.Instance.IsTaskRunning(RunningServicePrintTask.TASK_NAME))
            {
                IServiceTask currentTask =
                    ServiceManager.Instance.CurrentExecutor.GetTaskByName(RunningServicePrintTask.TASK_NAME);
                if (currentTask != null)
                {
                    currentTask.CancelTask();
                }
            }
        }
    }
}
