/*
 * Drives periodic housekeeping from one repeating System.Timers.Timer whose Elapsed event raises
 * OnServerTimeTickEvent, which Init wires to ServerTimeTickEventHandler. ReadConfiguration should
 * run before Init, because Init starts the timer with timeTickInterval. On the first tick a
 * separate thread deletes files older than 4320 minutes (72 hours) from the picture,
 * matting-result and log folders. On later ticks, once scanning has been idle for over a minute,
 * the handler counts the pictures. If any are waiting it starts the FTP upload on the UI
 * dispatcher; otherwise it may shut the machine down. The class also holds a login request, an MD5
 * helper and a retry of failed database inserts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlleRel.Common;
using AlleRel.Common.Config;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Database.Beans;
using AlleRel.FileUpload;
using AlleRel.HttpClient;
using AlleRel.Transaction.Impl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;


namespace AlleRel.Bussiness
{
    /// <summary>
    /// Plain pair of code and name, both defaulting to empty strings rather than null.
    /// </summary>
    public class UserInfo
    {
        public String code = "";
        public String name = "";

    }


    /// <summary>
    /// @describe:  定时处理
    /// 1，清理过期的图片和日志
    /// 2，空闲时上传图片
    /// 3，工作完成后关闭电脑
    /// </summary>
    public class ServerTimeTickManager
    {
        /// <summary>
        /// Configuration key that ReadConfiguration reads to get the tick interval.
        /// </summary>
        public const String TIME_TICK_KEY = "TimeTick";

        /// <summary>
        /// Stays 0 until ReadConfiguration succeeds; StartTimer raises any value below 500 to 500.
        /// </summary>
        private int timeTickInterval; //定时器间隔，以毫秒为单位
        private static System.Timers.Timer mainTimer;
        private Hashtable maptryCount = new Hashtable();
        /// <summary>
        /// Example: the first tick sets this to 1, and the deletion-thread start resets it to 0;
        /// ticks 2 to 12 then raise it to 11, so the earliest idle check is on tick 12.
        /// </summary>
        private int timeTickTimes = 0;        //tick 的tick 次数过滤
        private int removeCount = 0;
        private bool deletedLog = false;
        /// <summary>
        /// Lock object that makes removePic runs take turns.
        /// </summary>
        public object mutex = new object();
        private static ServerTimeTickManager instance;
        public static ServerTimeTickManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServerTimeTickManager();
                }
                return instance;
            }
        }
        /// <summary>
        /// Written both by removePic for non-log folders and by the tick handler, which resets it
        /// from the picture count before reading it.
        /// </summary>
        private bool hasTaskTodo = true;
        /// <summary>
        /// Copied from RenbeviaParams in Init; it gates only the automatic upload.
        /// </summary>
        private bool autoUploadPic = true;
        private bool firstLoad = true;

        private DateTime dtLastDelTime = DateTime.Now.AddMinutes(-10);
 
        #region 

        public event EventHandler<EargsTimeTick> OnServerTimeTickEvent;
        #endregion

        #region Timer FrameWork
        //创建Timer
        private void CreateTimer()
        {
            // Created once; AutoReset makes it repeat, and Enabled false keeps it silent until
            // StartTimer. The interval set here is replaced by StartTimer.
            if (mainTimer == null)
            {
                mainTimer = new System.Timers.Timer();
                mainTimer.Elapsed += new ElapsedEventHandler(TimerElapsedEventHandler);
                mainTimer.Interval = RenbeviaParams.SYSTEM_TIMER_ELAPSED_INTERVAL;
                mainTimer.AutoReset = true;
                mainTimer.Enabled = false;
            }
        }

        //启动Timer
        private void StartTimer(int mills)
        {
            // Example: an unconfigured interval of 0 becomes 500 ms.
            if (mills < 500)
            {
                mills = 500;
            }
            // If the timer is already running, the call does nothing and the interval is not
            // changed.
            if (mainTimer != null && !mainTimer.Enabled)
            {
                mainTimer.Interval = mills;
                mainTimer.Start();
            }
        }

        //停止timer
        public void StopTimer()
        {
            if (mainTimer != null)
            {
                mainTimer.Stop();
            }
        }

        //销毁Timer
        public void DisposeTimer()
        {
            if (mainTimer != null)
            {
                mainTimer.Stop();
                mainTimer.Dispose();
                // Clearing the field lets a later CreateTimer build a fresh timer.
                mainTimer = null;

            }
        }

       
        /// <summary>
        /// 定时器事件处理
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void TimerElapsedEventHandler(object source, ElapsedEventArgs e)
        {
            // Without a SynchronizingObject, System.Timers.Timer raises Elapsed on a thread-pool
            // thread, so all tick work runs off the UI thread.
            DoTriggerTimeTickEvent(null);
        }

        /// <summary>
        /// 触发定时器事件
        /// </summary>
        /// <param name="dummyObj"></param>
        private void DoTriggerTimeTickEvent(object dummyObj)
        {

            // Nothing happens on a tick while no handler is subscribed.
            if (OnServerTimeTickEvent != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsTimeTick>(OnServerTimeTickEvent, this, new EargsTimeTick());
            }
        }
        #endregion

        /// <summary> 初始化 </summary>
        public void Init()
        {
            // Order matters: the handler must be attached before the timer starts. Each call to
            // Init adds another subscription, which would run the handler once per subscription on
            // every tick.
            OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(ServerTimeTickEventHandler);
            CreateTimer();
            StartTimer(timeTickInterval);
            autoUploadPic = RenbeviaParams.Instance.AutoUploadPic;
        }

        /// <summary> 读取配置并初始化 </summary>
        public void ReadConfiguration()
        {
            try
            {
                // If this throws, the error is logged and the interval keeps its previous value,
                // which is 0 at first.
                this.timeTickInterval = ConfigHelper.GetConfigInt(TIME_TICK_KEY);
            }

            catch (Exception ex)
            {
                Logger.LogError("SortInfoManager.ReadConfiguration", "【ServerInfo】：  SortInfoManager read configuration Failed : " + ex.Message);
            }
        }

        /// <summary> 终止Timer </summary>
        public void ShutDown()
        {
            CloseAllTimer();
        }

        //删除指定目录下的指定文件
        private void removePic(string strDir, int deleteCount, int saveMinutes)
        {
            // The lock on mutex makes concurrent deletion runs take turns.
            lock (mutex)
            {
                try
                {
                    // A missing folder returns without touching hasTaskTodo or deletedLog.
                    if (!Directory.Exists(strDir))
                    {
                        removeCount = 0;
                        return;
                    }
                    DirectoryInfo pDir = new DirectoryInfo(strDir);
                    ArrayList arPicList = new ArrayList();
                    int nIndex = 0;
                    foreach (FileSystemInfo fsinfo in pDir.GetFileSystemInfos())
                    {

                        if (fsinfo is FileInfo)
                        {
                            string name = fsinfo.Name;
                            DateTime dtFileCreation = fsinfo.CreationTime; //文件创建的时间
                            if (DateTime.Now.Subtract(dtFileCreation).TotalMinutes > saveMinutes)
                            {
                                nIndex++;
                                if (nIndex > deleteCount)
                                {
                                    break;
                                }
                                //删除文件
                                arPicList.Add(fsinfo.FullName);
                            }

                        }
                    }


                    // The test is case-sensitive and matches any path containing "Log", so the
                    // Log, LogDog and CSLog folders set deletedLog, and only the other folders
                    // decide hasTaskTodo.
                    if (!strDir.Contains("Log")) {
                        if (arPicList.Count == 0)
                        {
                            hasTaskTodo = false;
                        }
                        else
                        {
                            hasTaskTodo = true;
                        }
                    } else {
                        deletedLog = true;
                    }

                    
                    // Deletion happens after the scan finishes; a failing delete skips the
                    // remaining files of this run and is logged below.
                    foreach (String strPicName in arPicList)
                    {
                        File.Delete(strPicName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("removePic ex", ex.ToString());
                }
            }
        }

        #region 服务器信息更新定时器
        /// <summary>
        /// 首次执行时清理过期文件；空闲时有图片则上传，没有则关闭电脑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ServerTimeTickEventHandler(object sender, EargsTimeTick args)
        {
            try
            {
                
                timeTickTimes++;
                
                
                // With AutoReset on, Elapsed could fire again on another thread while this handler
                // is still running; stopping here prevents that overlap.
                mainTimer.Stop();
                DateTime dtNow = DateTime.Now;
                
                if (firstLoad) {
                    // Deletion runs on its own thread so the tick is not held up, and it happens
                    // only once per instance.
                    HandleDeleteImgThread(".\\pic");
                    firstLoad = false;
                }

                // Both checks must pass: the last scan is over a minute old, and more than 10
                // ticks have passed since the counter was last reset.
                if (dtNow.Subtract(RenbeviaParams.Instance.dtLastScanTime).TotalMinutes > 1 && timeTickTimes > 10)
                {
                    timeTickTimes++;
                    DirectoryInfo dir = new DirectoryInfo(RenbeviaParams.Instance.strPicDir);
                    FileInfo[] fsinfos = dir.GetFiles();
                    
                    if (fsinfos.Length != 0)
                    {
                        hasTaskTodo = true;
                        // Keeps the window's picture count in step with the folder.
                        MainWindow.pictureTotal = fsinfos.Length;
                    }
                    else
                    {
                        hasTaskTodo = false;
                        MainWindow.pictureTotal = 0;
                    }
                    
                    
                    if (hasTaskTodo)
                    {
                        hasTaskTodo = false;
                          //执行后续上传文件的处理流程
                        if (autoUploadPic && RenbeviaParams.Instance.isLoginedIn)
                        {
                             HandleUploadImgThread();
                        }
                        timeTickTimes = 0;
                    }
                    else
                    {
                        // Runs when no pictures remain, but ShutdownThisPC acts only if
                        // FtpUploadProcess.Instance.SHUTDOWN_PC is set.
                        ShutdownThisPC();

                        timeTickTimes = 0;
                    }
                    
                    
                   
                }
               
                mainTimer.Start();
              
            }
            catch (Exception ex)
            {
                // The timer is restarted on failure too, so ticking continues after an error.
                mainTimer.Start();
                Common.Log.Logger.LogError("ServerTimeTickHandler", "【Bussiness】： " + ex.Message);
            }
        }

        private void HandleUploadImgThread()
        {
            // Invoke runs synchronously on the UI thread, so this tick thread waits until
            // FileUpload returns; a null Dispatcher skips the upload.
            Application.Current.Dispatcher?.Invoke(new Action(() =>
            {
                FtpUploadProcess.Instance.FileUpload();
            }));
        }
        //所有工作完成，关闭电脑
        private void ShutdownThisPC()
        {

            // Starts a hidden cmd.exe and types the Windows command that shuts down after 3
            // seconds, then "exit" so that WaitForExit can return.
            if (FtpUploadProcess.Instance.SHUTDOWN_PC)
            {
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.StandardInput.WriteLine("shutdown -s -t 3");
                proc.StandardInput.WriteLine("exit");
                proc.WaitForExit();
                proc.Close();
            }
        }
        private void HandleDeleteImgThread(string dirName)
        {
            // Each call starts a new thread and resets the tick counter, which delays the first
            // idle check.
            Thread thread = new Thread(new ParameterizedThreadStart(HandleDeleteImg));
            thread.Start(dirName);
            timeTickTimes = 0;
        }
        private void HandleDeleteImg(object dirName)
        {
            try
            {
                Logger.LogDebug("HandleDeleteImg begin", "HandleDeleteImg begin");
                // 4320 minutes is 72 hours. The pic and MattingResult folders drop up to 1000
                // files per run and the log folders up to 500. Because MattingResult runs after
                // pic, its result is the one left in hasTaskTodo.
                removePic(RenbeviaParams.Instance.strPicDir, 1000, 4320);
                // Replace changes every occurrence, so a path such as C:\pics\pic\ would become
                // C:\MattingResults\MattingResult\.
                string strDir1 = RenbeviaParams.Instance.strPicDir.Replace("pic", "MattingResult");
                removePic(strDir1, 1000, 4320);
                string strLog = RenbeviaParams.Instance.strPicDir.Replace("pic", "Log");
                removePic(strLog, 500, 4320);
                strLog = RenbeviaParams.Instance.strPicDir.Replace("pic", "LogDog");
                removePic(strLog, 500, 4320);
                strLog = RenbeviaParams.Instance.strPicDir.Replace("pic", "CSLog");
                removePic(strLog, 500, 4320);


            }
            catch (Exception ex)
            {
                Logger.LogError("HandleUploadImg", "Catch an Exception : " + ex.Message);
            }
        }
        /// <summary>
        /// Retries the inserts that failed before: each record whose RecordPacketInfo result is
        /// above 0 is removed from the failed list. Removal happens in a second loop because
        /// changing an ArrayList during foreach throws.
        /// </summary>
        private void insertBarCodeWeight()
        {
            try
            {
                ArrayList arrRecordGood = new ArrayList();
                foreach (BeanPacketInfo barCodeWeight in RenbeviaParams.Instance.m_arListInsertFailData)
                {
                    if (TransactionDatabase.Instance.RecordPacketInfo(barCodeWeight) > 0)
                    {
                        arrRecordGood.Add(barCodeWeight);
                    }
                }
                foreach (BeanPacketInfo barCodeWeight in arrRecordGood)
                {
                    RenbeviaParams.Instance.m_arListInsertFailData.Remove(barCodeWeight);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Hashes the UTF-8 bytes with MD5 and writes them as lower-case hex. Each byte is padded
        /// to two digits, so 10 gives "0a"; 16 bytes give 32 characters, which makes the final
        /// PadLeft a no-op.
        /// </summary>
        public string md5(string strVal)
        {
            MD5CryptoServiceProvider tmpMd5 = new MD5CryptoServiceProvider();
            Byte[] valByte = System.Text.Encoding.UTF8.GetBytes(strVal);

            valByte = tmpMd5.ComputeHash(valByte);
            tmpMd5.Clear();

            //根据计算得到的Hash码翻译为MD5码
            string strMd5 = "";
            for (int i = 0; i < valByte.Length; i++)
            {
                strMd5 += Convert.ToString(valByte[i], 16).PadLeft(2, '0');
            }

            //returns the key：
            return strMd5.PadLeft(32, '0');
        }
        /// <summary>
        /// 登录
        /// </summary>
        private void login()
        {
            try
            {
                Logger.LogDebug("login", "【login】：need login again");
                string empCode = RenbeviaParams.Instance.LoginEmpCode;
                string pdaPassword = RenbeviaParams.Instance.LoginPwd;

                // Only the MD5 hex of the stored password is sent.
                pdaPassword = md5(pdaPassword);
                ConfigSectionOpOrg sectionOpOrg = (ConfigSectionOpOrg)ConfigurationManager.GetSection("OpOrgs");
                string requestUrl = sectionOpOrg.OpOrg.SerVerIP + "plogin.action";
                string opOrgCode = sectionOpOrg.OpOrg.OpOrgId;
                string pdaTerminalCode = sectionOpOrg.OpOrg.OpOrgCode;

                DateTime dtNow = DateTime.Now;
                // The date text follows the machine's current culture format.
                string verifyDate = dtNow.ToLocalTime().ToString();
                string body = "000367{\"tid\":\"" + opOrgCode + "\",\"trace\":\"\",\"mty\":\"0851\",\"opOrgCode\":\"" + pdaTerminalCode +
                   "\",\"deviceType\":\"PDA\",\"opTerminal\":\"" + opOrgCode + "\",\"empCode\":\"" + empCode + "\",\"pdaPassword\":\"" + pdaPassword + "\",\"verifyDate\":\"" + verifyDate + "\"" +
                   ",\"connectionType\":\"2\",\"os\":\"01\",\"osVersion\":\"0.0.0.0\",\"softVersion\":\"0.0.0.0\",\"pdaType\":\"70W\"}";

                AlleRel.HttpClient.HttpUtil httputil = new AlleRel.HttpClient.HttpUtil();
                string strPost = httputil.SendPost(requestUrl, body);

                // The reply's first six characters are skipped before JSON parsing, matching the
                // six-character prefix put before the request JSON.
                JObject jo = (JObject)JsonConvert.DeserializeObject(strPost.Substring(6));

                if (jo == null)
                {
                    return;
                }
                JToken respCode = jo["respCode"];
                JToken respMessage = jo["resMessage"];

                if (respCode != null)
                {

                    string strRespCode = respCode.ToString();
                    // Any of these response-code prefixes ends the login without storing a session
                    // or a role; other codes fall through.
                    if (strRespCode.StartsWith("001"))
                    {
                        return;
                    }
                    if (strRespCode.StartsWith("002"))
                    {
                        return;
                    }
                    if (strRespCode.StartsWith("003"))
                    {
                        return;
                    }
                    if (strRespCode.StartsWith("009"))
                    {
                        return;
                    }
                }
                JToken sessionID = jo["sessionId"];
                // The session and the logged-in flag are set only when the reply carries a
                // sessionId.
                if (sessionID != null)
                {
                    RenbeviaParams.Instance.SessionID = sessionID.ToString();
                    RenbeviaParams.Instance.IsLogined = true;
                }
                JToken orgType = jo["orgType"];
                JToken orgAirType = jo["orgAirType"];
                // orgType "0" gives BAS, and "1" gives L0 or L1 by orgAirType; any other
                // combination leaves the role unchanged. A reply without these fields lands in the
                // catch after the session is stored.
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
                Common.Log.Logger.LogError("login", "【login】：Catch an exception : " + ex.Message);
            }
        }

        #region  程序退出关闭所有定时器
        /// <summary>
        /// Stops the timer, then disposes it and clears the field, so a later Init would build a
        /// new one.
        /// </summary>
        private void CloseAllTimer()
        {
            // 关闭所有定时器
            StopTimer();
            DisposeTimer();
        }

        #endregion
        #endregion

    }
}
