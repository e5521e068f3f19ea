/*
 * Runs one shared timer that, on each tick, measures the time since the last scan. Once no scan
 * has happened for over two minutes, it counts the pending pictures and triggers an FTP upload on
 * the UI dispatcher. At most every five minutes it also prunes old matting results and logs on a
 * background thread. ReadConfiguration loads the tick interval and must run before Init, which
 * wires the tick event to its handler and creates and starts the timer; ShutDown stops and
 * disposes it. The handler stops the timer while it works and restarts it afterwards, so ticks do
 * not overlap. Busy status, login state and paths are shared through the RenbeviaParams and
 * FtpUploadProcess singletons.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using AlleRel.Common;
using AlleRel.Database.Beans;
using System.Windows;
using AlleRel.FileUpload;
using AlleRel.Transaction.Impl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;
using AlleRel.Common.Log;
using System.Collections.Generic;
using System.Linq;
using AlleRel.Common.Eargs;
using AlleRel.HttpClient;
using AlleRel.Common.Config;

namespace AlleRel.Bussiness
{


    public class ServerTimeTickManager
    {
        #region  config keys

        /// <summary>
        /// Configuration key read by ReadConfiguration to get the timer interval in milliseconds.
        /// </summary>
        public const string TIME_TICK_KEY = "TimeTick";

        #endregion

        #region Private members
        private Hashtable maptryCount = new Hashtable();
        /// <summary>
        /// Counts ticks since the last reset; the handler needs it above 1, so the first tick after
        /// a reset never starts an upload.
        /// </summary>
        private int timeTickTimes = 0;
        private int removeCount = 0;
        /// <summary>
        /// Lock taken by removePic so two pruning threads never walk and delete in a directory at
        /// the same time.
        /// </summary>
        public object mutex = new object();
        /// <summary>
        /// Set once removePic has run on a path containing "Log"; nothing here clears it, so after
        /// that HandleDeleteImg skips log pruning for the life of the process.
        /// </summary>
        private bool deletedLog = false;

        /// <summary>
        /// Static, so the timer is shared by the type and lives until DisposeTimer sets it back to
        /// null.
        /// </summary>
        private static Timer mainTimer = null;

        private int timeTickInterval;

        private static ServerTimeTickManager instance;

        /// <summary>
        /// Recomputed on each qualifying tick from whether the picture directory holds any files.
        /// </summary>
        private bool hasTaskTodo = true;

        private bool autoUploadPic = true;
        #endregion Private members

        public event EventHandler<EargsTimeTick> OnServerTimeTickEvent;

        /// <summary>
        /// Creates the singleton lazily on first access, without locking.
        /// </summary>
        public static ServerTimeTickManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new ServerTimeTickManager();
                return instance;
            }
        }

        /// <summary>
        /// Builds the timer only once and leaves it disabled; the interval set here is replaced by
        /// StartTimer.
        /// </summary>
        private void CreateTimer()
        {
            if (mainTimer == null)
            {
                mainTimer = new Timer();
                mainTimer.Elapsed += new ElapsedEventHandler(TimerElapsedEventHandler);
                mainTimer.Interval = RenbeviaParams.SYSTEM_TIMER_ELAPSED_INTERVAL;
                mainTimer.AutoReset = true;
                mainTimer.Enabled = false;
            }
        }

        private void StartTimer(int mills)
        {
            // Clamps to a 500 ms floor; for example, if ReadConfiguration never ran,
            // timeTickInterval is 0 and the timer ticks every 500 ms.
            if (mills < 500)
                mills = 500;
            // Skipped when the timer is already running, so a second call does not change the
            // interval.
            if (mainTimer != null && mainTimer.Enabled == false)
            {
                mainTimer.Interval = mills;
                mainTimer.Start();
            }
        }

        public void StopTimer()
        {
            if (mainTimer != null)
                mainTimer.Stop();
        }

        /// <summary>
        /// After this, StartTimer does nothing until CreateTimer builds a new timer.
        /// </summary>
        public void DisposeTimer()
        {
            if (mainTimer != null)
            {
                mainTimer.Stop();
                mainTimer.Dispose();
                mainTimer = null;
            }
        }

        private void TimerElapsedEventHandler(object source, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the tick handler and the cleanup
            // decisions run off the UI thread.
            DoTriggerTimeTickEvent(null);
        }

        private void DoTriggerTimeTickEvent(object dummyObj)
        {
            // The null check avoids raising the event before Init has subscribed the handler.
            if (OnServerTimeTickEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(OnServerTimeTickEvent, this, new EargsTimeTick());
            }
        }

        public void Init()
        {
            // Every tick now runs ServerTimeTickEventHandler; calling Init twice would subscribe
            // it twice.
            OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(ServerTimeTickEventHandler);

            CreateTimer();

            // Uses the interval loaded by ReadConfiguration, which therefore has to be called
            // first.
            StartTimer(timeTickInterval);

            this.autoUploadPic = RenbeviaParams.Instance.AutoUploadPic;
        }

        public void ReadConfiguration()
        {
            try
            {
                // On failure the interval keeps its previous value, 0 at start, which StartTimer
                // raises to 500 ms.
                timeTickInterval = ConfigHelper.GetConfigInt(TIME_TICK_KEY);
            }
            catch (Exception ex)
            {
                Logger.LogError("SortInfoManager.ReadConfiguration", "【ServerInfo】：  SortInfoManager read configuration Failed : " + ex.Message);
            }
        }

        public void ShutDown()
        {
            CloseAllTimer();
        }

        /// <summary>
        /// Deletes at most deleteCount files in strDir whose creation time is older than
        /// saveMinutes, skipping the debug and error log files. The paths are collected first and
        /// deleted afterwards.
        /// </summary>
        private void removePic(string strDir, int deleteCount, int saveMinutes)
        {
            lock (this.mutex)
            {
                try
                {
                    if (!Directory.Exists(strDir))
                    {
                        // A missing directory only resets removeCount and returns, leaving
                        // deletedLog untouched.
                        this.removeCount = 0;
                        return;
                    }
                    DirectoryInfo folder = new DirectoryInfo(strDir);
                    ArrayList fileList = new ArrayList();

                    int count = 0;

                    foreach (FileSystemInfo file in folder.GetFileSystemInfos())
                    {
                        if (file is FileInfo)
                        {
                            var nameOfLogDebug = file.Name ;
                            // Matched with Contains, so any file name that includes either string
                            // is kept.
                            if (nameOfLogDebug.Contains("log_debug.txt") || nameOfLogDebug.Contains("log_error.txt")) continue;
                            DateTime creatTime = file.CreationTime;

                            DateTime now = DateTime.Now;

                            TimeSpan start = now.Subtract(creatTime);

                            double totalMinutes = start.TotalMinutes;

                            if (totalMinutes > saveMinutes)
                            {
                                count++;
                                // Example: with deleteCount 50 and 60 old files, the first 50
                                // found are queued and the 51st ends the loop. Newer files do not
                                // count toward the limit.
                                if (count <= deleteCount)
                                {
                                    fileList.Add(file.FullName);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // The flag is set even when no file qualified, which still stops later log
                    // pruning in HandleDeleteImg.
                    if (strDir.Contains("Log"))
                    {
                        deletedLog = true;
                    }

                    foreach (string f in fileList)
                    {
                        File.Delete(f);
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the remaining deletions and is only logged.
                    Logger.LogError("removePic ex", ex.ToString());
                }
            }
        }

        private void ServerTimeTickEventHandler(object sender, EargsTimeTick args)
        {
            try
            {
                timeTickTimes++;
                // Stopping for the whole handler keeps a slow upload from overlapping the next
                // tick; both the normal path and the catch start the timer again.
                mainTimer.Stop();

                #region 上传判断

                DateTime now = DateTime.Now;

                // The gap since dtLastScanTime decides whether the system counts as busy.
                TimeSpan start = now.Subtract(RenbeviaParams.Instance.dtLastScanTime);

                double totalMinutes = start.TotalMinutes;

                // Only a gap below 2 ms sets the busy flag; gaps between that and two minutes
                // leave the flag as it was.
                if ((start.TotalMilliseconds) < 2)
                {
                    FtpUploadProcess.Instance.SYSTEM_BUSY_STATUS = true;
                }

                // Example: after a reset timeTickTimes is 0. The first tick makes it 1 and fails
                // here; the second makes it 2 and passes if more than two minutes have passed
                // since the last scan.
                if ((totalMinutes > 2) && timeTickTimes > 1)
                {
                    FtpUploadProcess.Instance.SYSTEM_BUSY_STATUS = false;

                    this.timeTickTimes++;
                    string dirPic = RenbeviaParams.Instance.strPicDir;
                    DirectoryInfo diPic = new DirectoryInfo(dirPic);
                    // GetFiles throws if the picture directory is missing; the catch logs it and
                    // restarts the timer.
                    FileInfo[] fiList = diPic.GetFiles();
                    if (fiList.Length > 0)
                    {
                        this.hasTaskTodo = true;
                        // Publishes the pending count through the static MainWindow.pictureTotal.
                        MainWindow.pictureTotal = fiList.Length;
                    }
                    else
                    {
                        this.hasTaskTodo = false;
                        MainWindow.pictureTotal = 0;
                    }

                    if (this.hasTaskTodo == true)
                    {
                        this.hasTaskTodo = false;
                        // Upload and cleanup run only when logged in. Either way the counter is
                        // reset, so the two-tick wait starts over.
                        if (RenbeviaParams.Instance.isLoginedIn == true)
                        {
                            //notify to upload
                            HandleUploadImgThread();
                            HandleDeleteImgThread(RenbeviaParams.Instance.strPicDir);
                        }
                        this.timeTickTimes = 0;
                    }
                    else
                    {
                        this.timeTickTimes = 0;
                    }

                }

                #endregion

                mainTimer.Start();
            }
            catch (Exception ex)
            {
                // Restarting here keeps an exception from leaving the timer stopped.
                mainTimer.Start();
                Logger.LogError("ServerTimeTickHandler", "【Bussiness】： " + ex.Message);
            }
        }

        private void HandleUploadImgThread()
        {
            // Invoke blocks this timer thread until DoFileUpload returns on the UI thread, so the
            // timer stays stopped for the whole upload.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                FtpUploadProcess.Instance.DoFileUpload();
            }));
        }

        private void ShutdownThisPC()
        {
            // Does nothing unless the upload process has set SHUTDOWN_PC.
            if (AlleRel.FileUpload.FtpUploadProcess.Instance.SHUTDOWN_PC == true)
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName    = "cmd.exe";
                p.StartInfo.UseShellExecute = false;    //是否使用操作系统shell启动
                p.StartInfo.RedirectStandardInput = true;   //接受来自调用程序的输入信息
                p.StartInfo.RedirectStandardOutput = true;  //由调用程序获取输出信息
                p.StartInfo.RedirectStandardError = true;   //重定向标准错误输出
                p.StartInfo.CreateNoWindow = true;  //不显示程序窗口


                p.Start();//启动程序

                //向cmd窗口发送输入信息
                p.StandardInput.WriteLine("shutdown -s -t 3");
                // Commands go through redirected standard input: a shutdown with a three-second
                // delay, then exit so WaitForExit can return.
                p.StandardInput.WriteLine("exit");

                p.WaitForExit();//等待程序执行完退出进程
                p.Close();
            }
        }


        private void HandleDeleteImgThread(string dirName)
        {
            DateTime dtCurTime = DateTime.Now;
            // Throttles cleanup to once per five minutes. dtLastDelTime is updated before the
            // thread starts, so later ticks inside the window skip it.
            if((dtCurTime - dtLastDelTime).TotalMinutes > 5.0)
            {
                dtLastDelTime = dtCurTime;
                //notify to delete
                Thread thd = new Thread(new ParameterizedThreadStart(HandleDeleteImg));
                thd.Start(dirName);
                this.timeTickTimes = 0;
            }
        }

        private void HandleDeleteImg(object dirName)
        {
            try
            {
                Logger.LogDebug("HandleDeleteImg begin", "HandleDeleteImg begin");
                // Sibling directories come from replacing every case-sensitive "pic" in the
                // picture path, e.g. "C:\\data\\pic" gives "C:\\data\\MattingResult".
                string strMattingDir = RenbeviaParams.Instance.strPicDir.Replace("pic", "MattingResult");
                // Removes matting results older than 30 minutes, up to 1000 per run.
                removePic(strMattingDir, 1000, 30);
                string strLogDir = RenbeviaParams.Instance.strPicDir.Replace("pic", "Log");
                if (!deletedLog)
                {
                    // Keeps logs 7200 minutes (five days) and removes up to 50 per run.
                    removePic(strLogDir, 50, 7200);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("HandleUploadImg", "Catch an Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Retries each record in m_arListInsertFailData and removes those RecordPacketInfo
        /// accepted with a reply above 0. Any exception ends the pass quietly, and records not yet
        /// removed stay for a later call.
        /// </summary>
        private void insertBarCodeWeight()
        {
            try
            {
                ArrayList arRemovingItem = new ArrayList();
                foreach (BeanPacketInfo beanWeightBarcodeData in RenbeviaParams.Instance.m_arListInsertFailData)
                {
                    int reply = TransactionDatabase.Instance.RecordPacketInfo(beanWeightBarcodeData);
                    if (reply > 0)
                    {
                        arRemovingItem.Add(beanWeightBarcodeData);
                    }
                }

                // Removal happens in a second loop because an ArrayList cannot change while it is
                // being enumerated.
                foreach (BeanPacketInfo beanWeightBarcodeData in arRemovingItem)
                {
                    RenbeviaParams.Instance.m_arListInsertFailData.Remove(beanWeightBarcodeData);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as lowercase hex. Each byte is padded to two digits,
        /// so 0x0A becomes "0a" rather than "a".
        /// </summary>
        public string md5(string strVal)
        {
            MD5 md5 = new MD5CryptoServiceProvider();

            Byte[] testBytes = System.Text.Encoding.UTF8.GetBytes(strVal);
            testBytes = md5.ComputeHash(testBytes);

            md5.Clear();

            string ret = "";
            for (int i = 0; i < testBytes.Length; i++)
            {
                ret += Convert.ToString(testBytes[i], 16).PadLeft(2, '0');
            }
            return ret.PadLeft(32, '0');
        }

        /// <summary>
        /// Posts the stored credentials to plogin.action on the configured server. On an accepted
        /// reply it stores the session ID and sets the program role from orgType and orgAirType.
        /// </summary>
        private void login()
        {
            try
            {
                Logger.LogDebug("login", "【login】：need login again");

                string usercode = RenbeviaParams.Instance.LoginEmpCode;
                string userpwd = RenbeviaParams.Instance.LoginPwd;

                // The password is sent as its MD5 hex string.
                userpwd = md5(userpwd);

                ConfigSectionOpOrg opOrg = (ConfigSectionOpOrg)ConfigurationManager.GetSection("OpOrgs");
                string url = opOrg.OpOrg.SerVerIP + "plogin.action";

                string opOrgId = opOrg.OpOrg.OpOrgId;
                string opOrgCode = opOrg.OpOrg.OpOrgCode;

                string verifyDate = DateTime.Now.ToLocalTime().ToString();
                // The body is a fixed six-character prefix followed by JSON built by string
                // concatenation.
                string body = "000367{\"tid\":\"" + @opOrgId + "\",\"trace\":\"" + @"" + "\",\"mty\":\"" + @"0851" +
                              "\",\"opOrgCode\":\"" + @opOrgCode + "\",\"deviceType\":\"" +
                              @"PDA" + "\",\"opTerminal\":\"" + @opOrgId + "\",\"empCode\":\"" +
                              @usercode + "\",\"pdaPassword\":\"" + @userpwd + "\",\"verifyDate\":\"" +
                              @verifyDate + "\",\"connectionType\":\"" + @"2" + "\",\"os\":\"" + @"01" +
                              "\",\"osVersion\":\"" + @"0.0.0.0" + "\",\"softVersion\":\"" + @"0.0.0.0" +
                              "\",\"pdaType\":\"" + @"70W" + "\"}";

                AlleRel.HttpClient.HttpUtil httpClient = new HttpClient.HttpUtil();
                string strPost = httpClient.SendPost(url, body);
                // Drops the first six characters of the reply and parses the rest as a JSON
                // object; a reply shorter than six characters throws and is logged.
                string strJson = strPost.Substring(6);
                Newtonsoft.Json.Linq.JObject loginReply = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(strJson);
                if (loginReply == null)
                {
                    return;
                }

                JToken respCode = loginReply["respCode"];
                JToken resMessage = loginReply["resMessage"];
                // A respCode starting with 001, 002, 003 or 009 ends the login without storing a
                // session; other codes, or none, continue.
                if (respCode != null)
                {
                    string userFlag = respCode.ToString();
                    if (userFlag.StartsWith("001"))
                    {
                        return;
                    }
                    if (userFlag.StartsWith("002"))
                    {
                        return;
                    }
                    if (userFlag.StartsWith("003"))
                    {
                        return;
                    }
                    if (userFlag.StartsWith("009"))
                    {
                        return;
                    }

                }

                JToken sessionID = loginReply["sessionId"];
                if (sessionID != null)
                {
                    // IsLogined is set only when the reply carries a sessionId.
                    RenbeviaParams.Instance.SessionID = sessionID.ToString();
                    RenbeviaParams.Instance.IsLogined = true;
                }

                JToken orgType = loginReply["orgType"];
                JToken orgAirType = loginReply["orgAirType"];

                // Example: orgType "0" gives BAS whatever orgAirType is, and "1" with "0" gives
                // L0; other pairs leave the role unchanged. A missing orgType throws here after
                // any session ID was stored, and the catch logs it.
                if (orgType.ToString() == "0")
                {
                    RenbeviaParams.Instance.ClientProgramRole = (int)ProgramRole.BAS;
                }

                if (orgType.ToString() == "1" && orgAirType.ToString() == "0")
                {
                    RenbeviaParams.Instance.ClientProgramRole = (int)ProgramRole.L0;
                }

                if (orgType.ToString() == "1" && orgAirType.ToString() == "1")
                {
                    RenbeviaParams.Instance.ClientProgramRole = (int)ProgramRole.L1;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("login", "【login】：Catch an exception : " + ex.Message);


            }
        }

        /// <summary>
        /// Stops the shared timer, then disposes it and clears it to null.
        /// </summary>
        private void CloseAllTimer()
        {
            StopTimer();
            DisposeTimer();
        }
    }
}
