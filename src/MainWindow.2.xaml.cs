/*
 * Runs the main window of a parcel scanning station. It starts a camera-and-scale wrapper, turns
 * each scanned package into a barcode-and-weight request, shows the reply, and keeps a photo of
 * each parcel on disk. The wrapper's CodeHandle event reaches PackageInfoCallBack, which puts a
 * PackageInfo into the bounded packageItems collection. The ProcessPackage thread takes these one
 * at a time, picks and filters a barcode, sends it with its weight through PacketInfo, and queues
 * the photo in imageCacheQueue for the ProcessImage thread to resize, save and display. Server
 * messages arrive in OnServerMessage, which can change m_strMode (read by ProcessPackage) and
 * start photo uploads, while a server tick refreshes the lamps, throughput, uptime, disk usage and
 * photo count. Worker threads reach controls through the Update and Play helpers, which re-invoke
 * themselves on the dispatcher using delegates created in MainWindow_Loaded before initCamera
 * starts those threads.
 */
using System;
using System.IO;
using System.Windows;
using AlleRel.Common.Log;
using AlleRel.Views.Dialog;
using AlleRel.Common.Eargs;
using AlleRel.Bussiness;
using AlleRel.MessageEargs;
using AlleRel.MessageClient;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Win32;
using System.Media;
using AlleRel.Common.Util;
using AlleRel.Database.Conn;
using LogisticsBaseCSharp;
using LogisticsBaseCSharp.LogisticsAPIStruct;
using System.Drawing;
using AlleRel.FileUpload;
using AlleRel.Database;
using AlleRel.Database.Beans;
using AlleRel.Transaction.Impl;
using System.Text;
using System.Text.RegularExpressions;
using AlleRel.FileInterface;
using AlleRel.Views.StoWindowManage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Diagnostics;
using System.Linq;

namespace AlleRel
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>更新按钮内容。</summary>
        private delegate void DelUpdateButtonContent(Button btn, string value);
        /// <summary>更新状态框图片。</summary>
        private delegate void DelPBoxShow(System.Windows.Controls.Image pbox, string imageKey);
        /// <summary>
        /// Signature used to re-invoke UpdateImageContent on the dispatcher when a worker thread
        /// such as ProcessImage calls it.
        /// </summary>
        private delegate void DelUpdateImageContent(System.Windows.Controls.Image img, string value);
        /// <summary>更新文本框内容。</summary>
        private delegate void DelUpdateTextBoxContent(TextBox txb, string value);
        /// <summary>
        /// Parameterless signature shared by the six voice methods; each Play*Voice method has a
        /// field of this type pointing back to itself, so it can run again on the UI thread.
        /// </summary>
        private delegate void DelSafeHandleControl();

        /// <summary>更新按钮内容</summary>
        private DelUpdateButtonContent delUpdateButtonContent;
        /// <summary>更新状态框图片</summary>
        private DelUpdateImageContent delUpdateImageContent;
        /// <summary>更新文本框内容</summary>
        private DelUpdateTextBoxContent delUpdateTextBoxContent;
        /// <summary>状态框图片地址</summary>
        private const string pathGreen = "./Resources/green_32.png";
        /// <summary>
        /// Both lamp paths are relative to the process's current directory and are turned into
        /// absolute file URIs in MainWindow_Loaded before the bitmaps are built.
        /// </summary>
        private const string pathRed = "./Resources/red_32.png";
        /// <summary>绿色状态框图片</summary>
        private BitmapImage bitmapGreen;
        /// <summary>红色状态框图片</summary>
        private BitmapImage bitmapRed;

        /// <summary>
        /// The marshalling delegates below stay null until MainWindow_Loaded assigns them, so a
        /// helper must not be reached from a worker thread before then; initCamera, which starts
        /// those threads, runs after the assignments.
        /// </summary>
        private DelPBoxShow delPBoxShow = null;
        private DelSafeHandleControl delReceiveSortCodeSuccessVoice = null;
        private DelSafeHandleControl delReceiveSortCodeFailedVoice = null;
        private DelSafeHandleControl delReceiveSortCodeTongHangVoice = null;
        private DelSafeHandleControl delReceiveSortCodeLockVoice = null;
        private DelSafeHandleControl delReceiveSortCodeUnbindVoice = null;
        private DelSafeHandleControl delBarCodeCopiedVoice = null;


        /// <summary>
        /// Camera and scale wrapper created in initCamera; its CodeHandle event feeds
        /// PackageInfoCallBack, and Window_Closed detaches the handlers and stops it.
        /// </summary>
        private LogisticsWrapper dwsManager;
        /// <summary>
        /// Background thread running ProcessPackage, started only when the wrapper's Start
        /// succeeds.
        /// </summary>
        private Thread processPackageThread;
        /// <summary>
        /// Background thread running ProcessImage; Window_Closed does not join it, and it ends when
        /// isRunningDWS turns false or when the process exits.
        /// </summary>
        private Thread processImageThread;

        private MediaPlayer player = new MediaPlayer();
        /// <summary>
        /// Backing field of CurrentFilePath, written both by ProcessImage on its worker thread and
        /// by SetImageContent on the UI thread, and read by the next-image command to reload the
        /// latest photo.
        /// </summary>
        private string currentFilePath = "";

        private string lastValidBarCode = ""; //缓存上次有效条码值

        /// <summary>
        /// One SoundPlayer per voice; their file locations are set in MainWindow_Loaded from the
        /// names in RenbeviaParams.
        /// </summary>
        private SoundPlayer soundPlayerSuccess = new SoundPlayer();
        private SoundPlayer soundPlayerFailed = new SoundPlayer();
        private SoundPlayer soundPlayerTonghang = new SoundPlayer();
        private SoundPlayer soundPlayerLock = new SoundPlayer();
        private SoundPlayer soundPlayerUnbind = new SoundPlayer();
        private SoundPlayer soundPlayerCopy = new SoundPlayer();

        public ArrayList ArListBarRule = new ArrayList();

        string strOpOrgId = string.Empty;
        string strOpCode = string.Empty;
        string strMethodName = "message.action";
        string strServerAddr = string.Empty;

        //记录面单或者包裹数量
        private int sortCount = 0;

        private Hashtable htBarcodes = new Hashtable();

        /// <summary>
        /// Single record object reused by every WriteLog call; its Key and Msg are overwritten on
        /// each call before it is offered to FileRecordTask.
        /// </summary>
        private FileRecordInfo recordInfo = new FileRecordInfo();

        public string CurrentFilePath
        {
            get { return currentFilePath; }
            set { currentFilePath = value; }
        }

        /// <summary>
        /// Set true only after the wrapper's Start succeeds; UpdateStatusLabels turns it into the
        /// green or red camera lamp on each server tick.
        /// </summary>
        private bool isCameraStart = false;

        private ArrayList m_arList_sorted = new ArrayList();
        /// <summary>
        /// Joined code strings, as built by AppendString, whose photo has already been queued, so a
        /// package that arrives again with the same code list does not queue a second image.
        /// </summary>
        private ArrayList m_arListImg = new ArrayList();

        /// <summary>
        /// Total size of the watched drive, read once in MainWindow_Loaded; it stays 0 if no drive
        /// has that letter.
        /// </summary>
        private float diskTotal = 0;

        public float diskFree = 0;
        public string diskName = "D";
        /// <summary>
        /// Cleared before the low-space prompt is shown, so later ticks do not prompt again while
        /// it stays false, whatever the user answered.
        /// </summary>
        private bool diskWarning = true;


        /// <summary>
        /// Last barcode actually sent by ProcessPackage; a package whose chosen barcode equals it
        /// is not sent again. It is static, so it is shared by every MainWindow instance.
        /// </summary>
        private static string lastcode = string.Empty;
        /// <summary>
        /// Number of barcodes sent by ProcessPackage, shown in TxtStatics after each send.
        /// </summary>
        private static int sentCount = 0;

        /// <summary>
        /// Photo counter shown by RefreshPictureCountHandler; DeleteExpiredPicture lowers it by one
        /// for each file it tries to delete.
        /// </summary>
        public static int pictureTotal = 0;


        /// <summary>
        /// Bounded hand-off from the wrapper callback to ProcessPackage. Add blocks the calling
        /// thread while 10000 items are waiting, and Take blocks the consumer while the collection
        /// is empty.
        /// </summary>
        private BlockingCollection<PackageInfo> packageItems = new BlockingCollection<PackageInfo>(10000);


        /// <summary>
        /// Loop flag for both worker threads; set true in initCamera before they start and false in
        /// Window_Closed.
        /// </summary>
        private bool isRunningDWS = false;

        /// <summary>
        /// Photos waiting to be saved; ProcessImage removes one extra image per loop pass while
        /// more than 15 are queued.
        /// </summary>
        private ConcurrentQueue<System.Drawing.Image> imageCacheQueue = new ConcurrentQueue<System.Drawing.Image>();

        public delegate void SafeImageHandler(System.Drawing.Image imageContent);

        /// <summary>
        /// Barcode most recently chosen for sending, or typed into TxtBarcode; ProcessImage reads
        /// it when it dequeues a photo to name the saved file.
        /// </summary>
        public string Barcode
        {
            get;private set;
        }

        /// <summary>
        /// Mirrors the text last written to TxtWeight through UpdateTextBoxContent.
        /// </summary>
        public string Weight
        {
            get;
            private set;
        }

        public string PicPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Sort mode as reported by the server in processSlotMsg. ProcessPackage checks it for
        /// "dep" and "arr" to pick the overweight limit and the zero-weight handling. It starts as
        /// "arrive", so the arrival rules apply until the server sends a mode.
        /// </summary>
        string m_strMode = "arrive";

        /// <summary>
        /// Tick counters: each of the two refresh handlers that use them acts on every 21st server
        /// tick, counting from 0 up to 20 and then resetting.
        /// </summary>
        private int timerCount = 0;
        private int timerCountDisk = 0;
        /// <summary>
        /// Value of sortCount at the previous efficiency refresh; the difference to the current
        /// count is the number of items in the last period.
        /// </summary>
        private int lastPackOnCount = 0;
        /// <summary>
        /// Start of the uptime shown in WorkingTime; set when the window object is constructed.
        /// </summary>
        private DateTime startTime = DateTime.Now;
        private Hashtable m_htBarCodes = new Hashtable();
        private Hashtable m_htCareWeightBarcodes = new Hashtable();
        private Hashtable m_htReqAndRes = new Hashtable();
        private Hashtable htBarcodeFilter = new Hashtable();
        /// <summary>
        /// Barcodes whose photo ProcessImage has already saved; a later image for the same barcode
        /// is not written again.
        /// </summary>
        private Hashtable htBarcodeSaved = new Hashtable();

        /// <summary>
        /// Barcode of the last request sent by ProcessPackage; a new package is skipped when this
        /// string contains its barcode.
        /// </summary>
        string strSendedBarCode = "";

        /// <summary>
        /// MainWindow
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The picture folder is created and its path is published in RenbeviaParams first,
            // because ProcessImage, uploads and deletions build file paths from strPicDir.
            initImgDir();

            //已有实例运行时提示并关闭
            if (System.Diagnostics.Process.GetProcessesByName("AlleRel").ToList().Count > 1)
            {
                // GetProcessesByName includes this process, so a count above 1 means another
                // process with the same name is already running.
                MessageBox.Show("应用已启动");
                Close();
                return;
            }

            string uuid = Guid.NewGuid().ToString();
           
            // For this user type a login is required; ShowDialog blocks until the dialog closes.
            if (RenbeviaParams.Instance.UserType == "sto")
            {
                LoginDialog logonWin = new LoginDialog();
                logonWin.ShowDialog();
                // DialogResult is a nullable bool and Convert.ToBoolean turns null into false, so
                // closing the dialog without a result also closes the main window.
                if (!Convert.ToBoolean(logonWin.DialogResult))
                {
                    this.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// MainWindowLoaded
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The lamp bitmaps must exist before the first PBoxShow calls below; those calls
                // run on the UI thread, so they use the bitmaps directly without the delegate.
                string strGreenPath = System.IO.Path.GetFullPath(pathGreen);
                bitmapGreen = new BitmapImage(new Uri(strGreenPath));
                strGreenPath = System.IO.Path.GetFullPath(pathRed);
                bitmapRed = new BitmapImage(new Uri(strGreenPath));

                PBoxShow(this.CameraStatus, "red");
                PBoxShow(this.ServerStatus, "red");

                // Marshalling delegates are created here, before initCamera starts the worker
                // threads later in this method, because the helpers pass them to Dispatcher.Invoke
                // when called off the UI thread.
                delPBoxShow = new DelPBoxShow(PBoxShow);
                delUpdateButtonContent = new DelUpdateButtonContent(UpdateButtonContent);
                delUpdateTextBoxContent = new DelUpdateTextBoxContent(UpdateTextBoxContent);
                delUpdateImageContent = new DelUpdateImageContent(UpdateImageContent);
                delReceiveSortCodeSuccessVoice = new DelSafeHandleControl(PlayReceiveSuccessVoice);
                delReceiveSortCodeFailedVoice = new DelSafeHandleControl(PlayReceiveErrorVoice);
                delReceiveSortCodeTongHangVoice = new DelSafeHandleControl(PlayTonghangErrorVoice);
                delReceiveSortCodeLockVoice = new DelSafeHandleControl(PlayLockErrorVoice);
                delReceiveSortCodeUnbindVoice = new DelSafeHandleControl(PlayUnbindErrorVoice);
               
                delBarCodeCopiedVoice = new DelSafeHandleControl(PlayCopyBarcodeErrorVoice);

                //事件
                ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(ServerTimeTickEventHandler);
                // Server replies and pushes are routed to OnServerMessage, which can change
                // m_strMode and start photo uploads.
                MessageProClient.Instance.OnMessageEvent += OnServerMessage;

                //加载默认的图片
                if (this.ImageContent != null)
                {
                    // desk.jpg from the working directory is shown as the placeholder until the
                    // first parcel photo is saved.
                    string path = System.Environment.CurrentDirectory;
                    SetImageContent(ImageContent, path + "\\desk.jpg");
                }

                // Each voice file is resolved under the Voice folder of the current directory.
                // SoundPlayer loads it on the first Play, so a missing file only shows up as an
                // exception that the Play*Voice method logs.
                soundPlayerSuccess.SoundLocation = "./Voice/" + RenbeviaParams.Instance.SuccessVoiceFileName;
                soundPlayerFailed.SoundLocation = "./Voice/" + RenbeviaParams.Instance.FailedVoiceFileName;
                soundPlayerTonghang.SoundLocation = "./Voice/" + RenbeviaParams.Instance.TonghangVoiceFileName;

                //锁定语音文件
                soundPlayerLock.SoundLocation = "./Voice/" + RenbeviaParams.Instance.LockVoiceFileName;
                //未绑定格口
                soundPlayerUnbind.SoundLocation = "./Voice/" + RenbeviaParams.Instance.UnbindVoiceFileName;
                //重复面单
                soundPlayerCopy.SoundLocation = "./Voice/" + RenbeviaParams.Instance.CopyVoiceFileName;
                //侦测的磁盘名
                diskName = RenbeviaParams.Instance.diskName;
                //总大小
                diskTotal = GetHardDiskSpace(diskName);

                TxtUser.Text = RenbeviaParams.Instance.RealName;

                //注销删除登录状态
                Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);

                // ToUpper throws if either setting is null; the catch below logs that, and the
                // rest of start-up continues.
                UpdateTextBoxContent(TxtMode, RenbeviaParams.Instance.currentMode.ToUpper() + "-" + RenbeviaParams.Instance.currentType.ToUpper());
            }
            catch (Exception ex)
            {
                Logger.LogError("MainWindowLoaded", "Catch an exception:" + ex.Message);
            }

            // Set outside the try, so other code can reach this window even when part of the
            // set-up above failed.
            RenbeviaParams.Instance.AppMainWindow = this;

            // Runs after the try block, so the camera is started even when loading images, sounds
            // or disk data failed.
            initCamera();
            UpdateTextBoxContent(PlatId, RenbeviaParams.Instance.PlatID);
            // These handlers run on every server tick; the efficiency and disk handlers only act
            // on every 21st.
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(RefreshEfficiencyHandler);
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(RefreshWorkTimeHandler);
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(RefreshDiskUsageHandler);
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(RefreshPictureCountHandler);
            // The calibration prompt runs on its own thread, so Loaded is not held up; its Yes/No
            // answer is not used.
            System.Threading.Thread thread = new Thread(new ThreadStart(showWeightAdjustPrompt));
            thread.Start();
        }

        private void showWeightAdjustPrompt()
        {
            // Shown from a non-UI thread, so the box has no owner window.
            MessageBox.Show("请正式操作前先进行标定？", "重量标定", MessageBoxButton.YesNo);
        }
     
        /// <summary>
        /// 服务端校验成功播放此语音
        /// </summary>
        private void PlayReceiveSuccessVoice()
        {
            try
            {
                // CheckAccess is false on a worker thread. Dispatcher.Invoke then runs this same
                // method on the UI thread through the delegate and waits for it, and that second
                // call takes the Play branch.
                if (!(this.CheckAccess()))
                {
                    this.Dispatcher.Invoke(delReceiveSortCodeSuccessVoice);
                }
                else
                {
                    // SoundPlayer.Play plays asynchronously, so the UI thread is not held for the
                    // length of the sound.
                    soundPlayerSuccess.Play();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PlayReceiveScannedVoice", "Catch an exception:" + ex.Message);
            }
        }
        /// <summary>
        /// 服务端校验失败播放此语音
        /// </summary>
        private void PlayReceiveErrorVoice()
        {
            try
            {
                if (!(this.CheckAccess()))
                {
                    // Same marshalling pattern as PlayReceiveSuccessVoice, with the failure sound.
                    this.Dispatcher.Invoke(delReceiveSortCodeFailedVoice);
                }
                else
                {
                    soundPlayerFailed.Play();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PlayReceiveScannedVoice", "Catch an exception:" + ex.Message);
            }
        }
        /// <summary>
        /// 服务端校验失败播放此语音
        /// </summary>
        private void PlayLockErrorVoice()
        {
            try
            {
                if (!(this.CheckAccess()))
                {
                    // Same marshalling pattern, playing the file configured as LockVoiceFileName.
                    this.Dispatcher.Invoke(delReceiveSortCodeLockVoice);
                }
                else
                {
                    soundPlayerLock.Play();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PlayLockErrorVoice", "Catch an exception:" + ex.Message);
            }
        }
        /// <summary>
        /// 服务端校验失败播放此语音
        /// </summary>
        private void PlayTonghangErrorVoice()
        {
            try
            {
                if (!(this.CheckAccess()))
                {
                    // ProcessPackage calls this for overweight parcels, so it usually arrives from
                    // the worker thread and is re-invoked on the dispatcher.
                    this.Dispatcher.Invoke(delReceiveSortCodeTongHangVoice);
                }
                else
                {
                    soundPlayerTonghang.Play();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PlayReceiveScannedVoice", "Catch an exception:" + ex.Message);
            }
        }

        /// <summary>更新状态框</summary>
        private void UpdateStatusLabels()
        {
            // Runs on each server tick; the lamps show the camera flag and the current socket
            // state of MessageProClient.
            if (this.isCameraStart)
            {
                PBoxShow(this.CameraStatus, "green");
            }
            else
            {
                PBoxShow(this.CameraStatus, "red");
            }

            if (MessageProClient.Instance.IsSocketConnect())
            {
                PBoxShow(this.ServerStatus, "green");
            }
            else
            {
                PBoxShow(this.ServerStatus, "red");
            }
        }

        /// <summary>　更改状态框的状态。 </summary>
        private void PBoxShow(System.Windows.Controls.Image pbox, string imageKey)
        {
            // Worker-thread callers are re-invoked synchronously; only the UI-thread call reaches
            // the assignment below.
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(delPBoxShow, new object[] { pbox, imageKey });
                return;
            }
            // Any key other than "green" or "red" falls back to the red lamp.
            BitmapImage image = bitmapRed;
            switch (imageKey)
            {
                case "green":
                    image = bitmapGreen;
                    break;
                case "red":
                    image = bitmapRed;
                    break;
            }
            pbox.Source = image;
        }
        private void UpdateImageContent(System.Windows.Controls.Image img, string path)
        {
            // A null control is ignored before marshalling, so nothing is queued on the dispatcher
            // for it.
            if (null == img)
            {
                return;
            }
            if (!this.CheckAccess())
            {
                // Invoke waits for SetImageContent to finish on the UI thread, including its wait
                // of up to four 50 ms sleeps for the file, so ProcessImage pauses for that time as
                // well.
                this.Dispatcher.Invoke(delUpdateImageContent, new object[] { img, path });
            }
            else
            {
                SetImageContent(img, path);
            }
        }
        private void UpdateButtonContent(Button btn, string value)
        {
            if (null == btn)
            {
                return;
            }
            if (!this.CheckAccess())
            {
                // Same dispatch pattern as UpdateImageContent.
                this.Dispatcher.Invoke(delUpdateButtonContent, new object[] { btn, value });
            }
            else
            {
                btn.Content = value;
            }
        }

        private void UpdateTextBoxContent(TextBox txb, string value)
        {
            if (null == txb)
            {
                return;
            }
            if (!this.CheckAccess())
            {
                // Worker threads such as ProcessPackage write weights, counts and status through
                // this path.
                this.Dispatcher.Invoke(delUpdateTextBoxContent, new object[] { txb, value });
            }
            else
            {
                 // Writing TxtWeight also stores the same text in the Weight property, including
                 // the empty string set by clearAllInfo.
                 if (txb.Name.Equals("TxtWeight"))
                {
                    if (value == "")
                    {
                        this.Weight = value;
                        txb.Text = value;
                    }
                    else
                    {
                        this.Weight = value;
                        txb.Text = value;
                    }
                }
                else
                {
                    txb.Text = value;
                    // An emptied slot box takes keyboard focus, for example after clearAllInfo
                    // resets it.
                    if (txb.Name.Equals("TxtSlot"))
                    {
                        if (value.Trim() == "")
                        {
                            txb.Focus();
                        }
                    }
                }
            }
        }

        private void ServerTimeTickEventHandler(object sender, EargsTimeTick args)
        {
            // Tick handler for the status lamps only; the other tick handlers are subscribed in
            // MainWindow_Loaded.
            this.UpdateStatusLabels();
        }

        private void recordDebugInfo(string strInfo)
        {
            // Debug lines are written only for this one PlatID value; for every other value this
            // method does nothing.
            if (RenbeviaParams.Instance.PlatID == "18")
            {
                FileRecordInfo info = new FileRecordInfo();
                info.Key = "Debug";
                info.Msg = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff") + " " + strInfo;
                FileRecordTask.OfferFileRecord(info);
            }
        }

        

        #region 初始化图片相关

        private void initImgDir()
        {
            try
            {
                string strInstallPath = Environment.CurrentDirectory;//获取或设置当前目录（该进程从中启动的目录）的完全限定路径。
                // strPicDir keeps a trailing backslash, so callers can append a bare file name to
                // it.
                string strPicFilePath = strInstallPath + "\\pic";
                RenbeviaParams.Instance.strPicDir = strPicFilePath + "\\";
                // Directory failures are ignored here; later saves into the folder then fail and
                // are logged by ProcessImage.
                if (!Directory.Exists(strPicFilePath))
                {
                    Directory.CreateDirectory(strPicFilePath);
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region 初始化相机
        /// <summary>
        /// 初始化相机
        /// </summary>
        public void initCamera()
        {
            try
            {
                // A new wrapper is built on each call; the config file path is relative to the
                // current directory.
                dwsManager = new LogisticsWrapper();

                int ret = dwsManager.Initialization(@".\Cfg\LogisticsBase.cfg");
                // A bad config or a second initialisation stops here without calling Start.
                if (ret == (int)InitStatus.StatusCFGError)
                {
                    MessageBox.Show(" 加载配置文件失败，请确认配置文件存在，并有效性");
                    return;
                }
                else if (ret == (int)InitStatus.StatusInitialAgainError)
                {
                    MessageBox.Show(" SDK多次初始化异常");
                    return;
                }

                // Attached before Start; Window_Closed detaches it again with
                // DetachCameraDisconnectCB.
                dwsManager.AttachCameraDisconnectCB();

                //2、启动算法:应用程序启动成功后调用
                ret = dwsManager.Start();
                // Each failure code from Start only shows a message; the check below then returns
                // for any code other than success, including codes not listed here.
                if (ret == (int)InitStatus.StatusNoEncryptedDog)
                {
                    MessageBox.Show(" 未检测到加密狗，请检测加密狗是否插入主机，并重启软件");
                }
                else if (ret == (int)InitStatus.StatusAlgorithmError)
                {
                    MessageBox.Show(" 算法初始化失败（一维码/清晰度抠面单），并重启软件");
                }
                else if (ret == (int)InitStatus.StatusModulReadCodeError)
                {
                    MessageBox.Show(" 读码模块初始化失败，并重启软件");
                }
                else if (ret == (int)InitStatus.StatusModulReadWeightError)
                {
                    MessageBox.Show(" 串口称打开失败，请确认串口是否被占用或是否存在，并重启软件");
                }
                else if (ret == (int)InitStatus.StatusCodeRuleFilterError)
                {
                    MessageBox.Show(" 条码过滤规则模块初始化失败，并重启软件");
                }
                else if (ret == (int)InitStatus.StatusModuleOutputError)
                {
                    MessageBox.Show(" 输出规则模块初始化失败，并重启软件");
                }
                else if (ret == (int)InitStatus.Status3DCameraError)
                {
                    MessageBox.Show(" 3D测体积相机初始化失败，并重启软件");
                }
                else if (ret == (int)InitStatus.StatusCarmeraCountError)
                {
                    MessageBox.Show(" 相机个数少于指定数量，请检查所有相机是否正常连接，并重启软件");
                }

                // Event handlers, flags and worker threads are set up only on success, so after
                // any failure isRunningDWS stays false and the camera lamp stays red.
                if (ret == (int)InitStatus.StatusSuccess)
                {
                    dwsManager.CodeHandle += PackageInfoCallBack;
                    dwsManager.CameraDisconnectEventHandler += CameraDisconnectCallBack;
                }
                else
                {
                    return;
                }

                // isRunningDWS must be true before the threads start, otherwise their while loops
                // would end at once.
                isCameraStart = true;
                isRunningDWS = true;
                // Both threads are background threads, so they do not keep the process alive after
                // the window closes.
                processPackageThread = new Thread(ProcessPackage);
                processPackageThread.IsBackground = true;
                processPackageThread.Start();
                processImageThread = new Thread(ProcessImage);
                processImageThread.IsBackground = true;
                processImageThread.Start();

                Logger.LogDebug(DateTime.Now.ToLongTimeString(), " 启动DWS成功");
            }
            catch (Exception ex)
            {
                // Any exception, including one from the wrapper's constructor, is shown in a
                // message box and leaves the camera not started.
                MessageBox.Show("初始化相机异常 " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// 获取硬盘总体大小
        /// </summary>
        /// <param name="str_HardDiskName">盘符</param>
        /// <returns>容量，以字节为单位</returns>
        private static float GetHardDiskSpace(string str_HardDiskName)
        {
            // DriveInfo names have the form D:\ so the letter gets a colon and a backslash before
            // comparing; a letter with no matching drive returns 0.
            long totalSize = 0;
            str_HardDiskName = str_HardDiskName + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    totalSize = drive.TotalSize;
                }
            }
            // The long byte count is returned as a float, which keeps about seven significant
            // digits, so large sizes are rounded.
            return totalSize;
        }

        /// <summary>
        /// Same lookup as GetHardDiskSpace, returning TotalFreeSpace, which is the free space on
        /// the volume without regard to user quotas.
        /// </summary>
        private static float GetHardDiskFreeSpace(string str_HardDiskName)
        {
            long totalSize = 0;
            str_HardDiskName = str_HardDiskName + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    totalSize = drive.TotalFreeSpace;
                }
            }
            return totalSize;
        }

        void RefreshDiskUsageHandler(object sender, EargsTimeTick args)
        {
            try
            {
                if (timerCountDisk < 20)
                {
                    timerCountDisk++;
                }
                else
                {
                    timerCountDisk = 0;

                    //刷新空闲磁盘空间
                    diskFree = GetHardDiskFreeSpace(diskName);
                    // Example: 50 GB free of 200 GB gives 0.25, then 25 after the multiply, shown
                    // as "25%".
                    float percent = diskFree / diskTotal;
                    percent *= 100;
                    // Only the first two characters of the number's text are kept, e.g. 45.678
                    // becomes "45%".
                    string info = percent.ToString().Substring(0, 2) + "%";
                    UpdateTextBoxContent(DiskUsage, info);

                    //空间不足10%时提示删除原来的图片;再导入新的图片
                    if (percent < 10 && diskWarning)
                    {
                        // The flag is cleared before the modal box opens, so later ticks do not
                        // open another prompt while this one is waiting or after it is answered.
                        diskWarning = false;
                        if (MessageBoxResult.Yes == MessageBox.Show("空闲磁盘空间过小，是否删除磁盘部分图片以保证正常作业？", "清理图片", MessageBoxButton.YesNo))
                        {
                            // Removes up to 5000 files from the picture folder.
                            DeleteExpiredPicture(5000);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("RefreshDiskUsageHandler", ex.ToString());
            }

        }

        void DeleteExpiredPicture(int sum)
        {
            try
            {
                string pathDir = RenbeviaParams.Instance.strPicDir;

                DirectoryInfo dir = new DirectoryInfo(pathDir);
                int count = 0;
                // Files are deleted in the order GetFiles returns them; e.g. with 7200 files and
                // sum 5000, the first 5000 are deleted and pictureTotal drops by 5000.
                FileInfo[] fileInfo = dir.GetFiles();
                count = fileInfo.Length;
                for (int i = 0; i < count; i++)
                {
                    if (i >= sum)
                        break;

                    // pictureTotal is lowered before File.Delete, so a delete that throws still
                    // counts, and it ends the whole loop through the catch.
                    pictureTotal--;
                    string Path = RenbeviaParams.Instance.strPicDir + fileInfo[i].Name;
                    //删除指定文件
                    File.Delete(Path);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DeleteExpiredPicture", ex.ToString());
            }

        }

        void RefreshPictureCountHandler(object sender, EargsTimeTick args)
        {
            // Refreshed on every tick from the static counter.
            string count = pictureTotal + "张";
            UpdateTextBoxContent(pictureCount, count);
        }

        void RefreshEfficiencyHandler(object sender, EargsTimeTick args)
        {
            if (timerCount < 20)
            {
                timerCount++;
            }
            else
            {
                timerCount = 0;
                //刷新效率
                int effiency = sortCount - lastPackOnCount;
                effiency *= 60;
                string info = effiency + "件/时";
                UpdateTextBoxContent(Efficiency, info);
                // The baseline moves only when the box is refreshed, so each figure covers one
                // 21-tick period.
                lastPackOnCount = sortCount;
            }
        }

        void RefreshWorkTimeHandler(object sender, EargsTimeTick args)
        {
            //刷新工作时长
            DateTime nowTime = DateTime.Now;
            TimeSpan t = nowTime.Subtract(startTime);
            // Hours is the hours part of the span, 0 to 23; whole days are not added to it.
            int hour = t.Hours;
            int minute = t.Minutes;
            int second = t.Seconds;
            string strHour = hour.ToString();
            string strMinute = minute.ToString();
            string strSecond = second.ToString();

            // Values below 10 get a leading zero, e.g. 1 h 2 min 3 s shows as "01:02:03".
            if (hour >= 0 && hour <= 9)
            {
                strHour = "0" + hour.ToString();
            }
            if (minute >= 0 && minute <= 9)
            {
                strMinute = "0" + minute.ToString();
            }
            if (second >= 0 && second <= 9)
            {
                strSecond = "0" + second.ToString();
            }

            string info = strHour + ":" + strMinute + ":" + strSecond;
            UpdateTextBoxContent(WorkingTime, info);
        }

        #region 处理相机
        private void ProcessImage()
        {
            try
            {
                // The loop polls every 15 ms, since ConcurrentQueue has no blocking take.
                while (this.isRunningDWS)
                {
                    try
                    {
                        if (imageCacheQueue.Count > 0)
                        {
                            // The barcode is read before dequeuing and is whatever Barcode holds
                            // now; ProcessPackage sets Barcode before it enqueues the matching
                            // photo.
                            string barCodeTemp = Barcode;
                            Logger.LogError("出队列之前图片数量 " + imageCacheQueue.Count, "ProcessImage");
                            // Both dequeues happen on this thread, so after the count check
                            // TryDequeue finds an item.
                            imageCacheQueue.TryDequeue(out System.Drawing.Image img);
                            Logger.LogError("出队列之后图片数量 " + imageCacheQueue.Count, "ProcessImage");
                            Logger.LogError("出队列之后对应的条码 " + barCodeTemp, "ProcessImage");
                            // Photos are saved only for barcodes longer than 10 characters that
                            // have not been saved yet; otherwise the image is just disposed below.
                            if (barCodeTemp.Length > 10 && htBarcodeSaved.ContainsKey(barCodeTemp) == false)
                            {
                                // The file name is the getPicName stem for this barcode plus .jpg,
                                // placed in strPicDir.
                                string strPicName = getPicName(barCodeTemp) + ".jpg";
                                try
                                {
                                    CurrentFilePath = RenbeviaParams.Instance.strPicDir + strPicName;
                                    Bitmap bitmap = (Bitmap)img;
                                    // ResizeBitmap returns a new 1024 × 682 bitmap and leaves the
                                    // original in img, which is disposed further down; from here
                                    // on, bitmap refers to the copy.
                                    bitmap = ResizeBitmap(ref bitmap);
                                    if (null == bitmap)
                                    {
                                        Logger.LogError("e.waybillImage is null ",CurrentFilePath);
                                        continue;
                                    }
                                    // The resized copy is saved and disposed before the display
                                    // update, which then loads the file from disk rather than from
                                    // memory.
                                    bitmap.Save(CurrentFilePath);
                                    bitmap.Dispose();
                                   

                                    
                                    UpdateImageContent(ImageContent, CurrentFilePath);
                                    if (img != null)
                                    {
                                        img.Dispose();
                                        img = null;
                                    }

                                    // Recorded only after a successful save, so after a failure a
                                    // later image for the same barcode can try again.
                                    htBarcodeSaved[barCodeTemp] = barCodeTemp;
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogError("ProcessImage ex" + ex.ToString(), "ProcessImage");
                                }
                            }

                            // Disposes images that were skipped or whose save failed; img is null
                            // here when it was already disposed above.
                            if (img != null)
                            {
                                img.Dispose();
                                img = null;
                            }
                        }

                        // Trims the backlog by one image per pass while more than 15 are waiting;
                        // the dropped image is disposed without being saved.
                        if (imageCacheQueue.Count > 15)
                        {
                            imageCacheQueue.TryDequeue(out System.Drawing.Image image);
                            image.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ProcessImage ex" + ex.ToString(), "ProcessImage out");
                    }
                    Thread.Sleep(15);
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        private bool isBarCodeValid(string barCode)
        {
            bool isVaild = false;
            try
            {
                // Codes shorter than 11 characters are rejected in every mode.
                if (barCode.Length < 11)
                {
                    return isVaild;
                }

                // This uses the local setting currentMode, not the server's m_strMode. In mode
                // "sto", or any mode containing "sf", the code must match Pattern; every other
                // mode accepts any code of 11 or more characters.
                if ((RenbeviaParams.Instance.currentMode.ToLower() == "sto" ||
                    RenbeviaParams.Instance.currentMode.ToLower().Contains("sf")))//按规则校验条码
                {
                    isVaild = Regex.IsMatch(barCode, RenbeviaParams.Instance.Pattern);
                }
                else
                {
                    isVaild = true;
                }
            }
            catch (Exception)
            {

            }
            // Any exception, such as one from a null barcode or a null pattern, leaves the result
            // false.
            return isVaild;
        }

        #region 处理包裹
        void ProcessPackage()
        {
            try
            {
                // Starts one second in the past, so the 500 ms throttle below lets the first
                // package through.
                DateTime dtLastSent = DateTime.Now.AddSeconds(-1);
                string codeList = "";

                while (this.isRunningDWS)
                {
                    try
                    {
                        // Take blocks until PackageInfoCallBack adds a package. An exception from
                        // Take is caught by the inner catch below, logged, and the loop carries
                        // on.
                        PackageInfo info = packageItems.Take();
                        //针对单码扫核查需求
                        if (info.OutputResult == 0)
                        {
                            // Code-only results (OutputResult 0) are not sent or shown; only
                            // OutputResult 1 reaches the steps below.
                            string code = AppendString(ref info.CodeList);
                        }
                        //针对单码称重需求
                        else if (info.OutputResult == 1)
                        {
                            // The raw integer weight is divided by 1000, e.g. 1250 becomes 1.25;
                            // strWeight is the default text of that number.
                            double dblTemp = Convert.ToDouble(info.Weight) / 1000;
                            string strWeight = dblTemp.ToString();

                            Logger.LogDebug("OutputResult==1 ", "OutputResult==1");
                        
                            // The overweight checks use the server-reported m_strMode: a mode
                            // containing "dep" is compared with DepOverWeight and one containing
                            // "arr" with ArrivalOverWeight, each only when its care flag is set. A
                            // hit clears the display, shows 超重, plays the Tonghang sound and skips
                            // the package.
                            if (m_strMode.Contains("dep") && dblTemp > RenbeviaParams.Instance.DepOverWeight && RenbeviaParams.Instance.IsDepWeightCare)
                            {
                                clearAllInfo();
                                Logger.LogDebug("读取到超重重量 ", info.Weight.ToString());
                                UpdateTextBoxContent(TxtStatus, "超重!");
                                PlayTonghangErrorVoice();
                                continue;
                            }
                            if (m_strMode.Contains("arr") && dblTemp > RenbeviaParams.Instance.ArrivalOverWeight && RenbeviaParams.Instance.IsArrivalWeightCare)
                            {
                                clearAllInfo();
                                UpdateTextBoxContent(TxtStatus, "超重!");
                                PlayTonghangErrorVoice();
                                continue;
                            }

                            // Picks one barcode from the valid codes: a code that appears twice
                            // wins at once; otherwise the longest wins and a tie keeps the earlier
                            // code. Example: [A of 12 chars, B of 13 chars, A] takes A, then B as
                            // longer, then A again on its repeat and stops.
                            string strBarCode = "";
                            ArrayList arlistTemp = new ArrayList();
                            arlistTemp.Clear();
                            for (int i = 0; i < info.CodeList.Count; i++)
                            {
                                Logger.LogDebug("barcode is", "barcode is " + info.CodeList[i]);

                                //如果读到的条码规则不匹配，则过滤掉
                                if (!isBarCodeValid(info.CodeList[i]))
                                {
                                    continue;
                                }
                                else
                                {
                                    if (arlistTemp.Contains(info.CodeList[i]))
                                    {
                                        strBarCode = info.CodeList[i];
                                        break;
                                    }
                                    else
                                    {
                                        if (info.CodeList[i].Length > strBarCode.Length)
                                        {
                                            strBarCode = info.CodeList[i];
                                        }
                                        arlistTemp.Add(info.CodeList[i]);
                                    }
                                }
                            }
                            // With no valid code nothing is sent, and the display keeps its last
                            // values.
                            if (strBarCode == "")
                            {
                                Logger.LogDebug(" strBarCode is  null", " strBarCode is  null");
                                continue;
                            }

                            //当前请求响应未发送前，不发起新请求
                            if(strSendedBarCode.Contains(strBarCode))
                            {
                                // Contains is a substring test against the last sent barcode, so
                                // the same barcode, or one contained in it, is skipped.
                                Logger.LogDebug(" strSendedBarCode.Contains " + strBarCode, " strSendedBarCode.Contains " + strBarCode);
                                continue;
                            }

                            DateTime nowTime = DateTime.Now;
                            TimeSpan ts = nowTime - dtLastSent;
                            double totalMillseconds = ts.TotalMilliseconds;
                            // Packages within 500 ms of the last send are dropped, not delayed:
                            // after a send at t=0, a new code at 300 ms is skipped and one at 600
                            // ms goes on.
                            if (totalMillseconds < 500) //距上次发送不足500毫秒则不处理
                            {
                                Logger.LogDebug("totalMillseconds<500", " totalMillseconds<500");
                                continue;
                            }

                            // strBarCode has already passed isBarCodeValid, so it has at least 11
                            // characters here; the lastcode check stops a barcode equal to the
                            // last one sent from going out again.
                            if (strBarCode != string.Empty && strBarCode.Length >= 10 && strBarCode != lastcode)
                            {
                                string code = AppendString(ref info.CodeList);

                                // Barcode is set before the photo is queued below, so ProcessImage
                                // names that photo after this barcode.
                                Barcode = strBarCode;

                                try
                                {
                                    

                                    // A weight of 0.005 or less counts as no reading: in arrival
                                    // modes PacketInfo supplies a random weight, and in other
                                    // modes the package is skipped without updating lastcode or
                                    // the throttle time. A weight text that does not parse is
                                    // logged and sent unchanged.
                                    if (System.Convert.ToDecimal(strWeight) <= 0.005m)
                                    {
                                        if (m_strMode.Contains("arr"))
                                        {
                                            strWeight = AlleRel.Bussiness.PacketInfo.Instance.getRandomWeight();
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogError("BarcodeInfoCallBack ", ex.ToString());
                                }

                                // lastcode, strSendedBarCode and dtLastSent are updated here, so
                                // the repeat and 500 ms checks above apply to this barcode from
                                // now on.
                                lastcode = strBarCode;
                                sentCount++;
                                strSendedBarCode = Barcode;

                                // The weight is stored for this barcode in htWayBillWeight before
                                // sendBarCode sends both.
                                htWayBillWeight[Barcode] = strWeight;
                                AlleRel.Bussiness.PacketInfo.Instance.sendBarCode(Barcode, strWeight);
                                dtLastSent = DateTime.Now;

                                UpdateTextBoxContent(TxtStatics, sentCount.ToString());
                                UpdateTextBoxContent(TxtWeight, strWeight);
                                UpdateBarSlot(lastcode);


                                Logger.LogDebug("处理包裹信息[条码重量体积]： {0}", AppendString(ref info.CodeList));
                                // A photo is queued only once per joined code string; a package
                                // without an original image still sends its barcode but queues
                                // nothing.
                                if (info.OriginalImage != null)
                                {
                                    if (!m_arListImg.Contains(code))
                                    {
                                        m_arListImg.Add(code);
                                        // imageCacheQueue is a ConcurrentQueue shared with
                                        // ProcessImage on another thread.
                                        imageCacheQueue.Enqueue(info.OriginalImage);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors in one package, including one from Take, are logged and the loop
                        // goes on with the next. A thread abort from Window_Closed is raised again
                        // after this catch and ends the thread.
                        Logger.LogDebug("ProcessPackage内部循环异常", e.ToString());
                    }

                    Thread.Sleep(10);
                }
            }
            catch (InvalidOperationException ex)
            {
                Logger.LogDebug("packageItems.Take异常（关注下即可）", ex.ToString());
            }
            catch (Exception e)
            {
                Logger.LogDebug("执行ProcessPackage异常", e.ToString());
            }
        }

        /// <summary>
        /// Joins the trimmed codes with underscores, e.g. [" A1 ", "B2"] gives "A1_B2". An empty
        /// list gives "", and a null list or entry ends in the catch with a message box and an
        /// empty result.
        /// </summary>
        private string AppendString(ref List<string> list)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < list.Count(); i++)
                {
                    if (i != 0)
                    {
                        sb.Append("_");
                    }

                    sb.Append(list[i].Trim());
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("执行AppendString异常" + ex.ToString());
                return string.Empty;
            }
        }
        #endregion


        private void CameraDisconnectCallBack(object o, LogisticsBaseCSharp.CameraStatusArgs status)
        {
            // Shows the new online state only; isCameraStart is not changed, so the camera lamp
            // stays as it was.
            System.Windows.MessageBox.Show("cameraStatus.IsOnline " + status.IsOnline.ToString());
        }

        /// <summary>
        /// Builds a PackageInfo from the event fields so ProcessPackage can work on it later on its
        /// own thread.
        /// </summary>
        private void PackageInfoCallBack(object o, LogisticsCodeEventArgs e)
        {
            try
            {
                PackageInfo info = new PackageInfo();
                info.CameraID = e.CameraID;
                info.OutputResult = e.OutputResult;
                info.CodeList = e.CodeList;
                info.AreaList = e.AreaList;
                info.Weight = e.Weight;
                info.VolumeInfo = e.VolumeInfo;
                info.OriginalImage = e.OriginalImage;
                info.WaybillImage = e.WaybillImage;
                info.ReceiveCodeTime = DateTime.Now;
                info.CodeTimeStamp = e.CodeTimeStamp;

                string code = AppendString(ref info.CodeList);
                if (e.OutputResult == 0)
                {
                    Logger.LogDebug("回调得到包裹信息(仅条码) {0}", code);
                }
                else
                {
                    Logger.LogDebug("回调得到包裹信息(条码重量体积) {0}", code);
                }

                // Packages are queued only while the worker loop runs and the collection still
                // accepts items. Both OutputResult branches add the item and differ only in the
                // log text. Add blocks this callback while 10000 items are waiting.
                if (!packageItems.IsAddingCompleted && this.isRunningDWS)
                {
                    if (info.OutputResult == 0)
                    {
                        packageItems.Add(info);
                        Logger.LogDebug("包裹信息加入处理队列(仅条码) {0}", code);
                    }
                    else
                    {
                        //加入工作队列
                        packageItems.Add(info);
                        Logger.LogDebug("包裹信息加入处理队列(条码重量体积) {0}", code);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("执行PackageInfoCallBack异常", ex.ToString());
            }
        }

        /// <summary>
        /// Percent-encodes every UTF-8 byte, letters included, as % followed by lowercase hex: "A"
        /// (byte 0x41) becomes "%41", and "中" (three bytes) becomes "%e4%b8%ad".
        /// </summary>
        public string UrlEncode(string str)
        {
            StringBuilder builder = new StringBuilder();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append("%" + Convert.ToString(bytes[i], 16));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Formats the raw weight with GetCleanStr, then warns in a message box when the result
        /// parses above 12 or does not parse; the formatted text is returned either way, e.g.
        /// "12500" becomes "12.500" and triggers the warning.
        /// </summary>
        private string GetWeight(string strWeight)
        {
            string weight = "0";

            weight = GetCleanStr(strWeight);

            try
            {
                decimal dWeight = Convert.ToDecimal(weight);

                if (dWeight > 12)
                {
                    System.Windows.MessageBox.Show("快件大于12公斤，请确认称数据是否异常");
                }
            }
            catch (Exception exX)
            {
                System.Windows.MessageBox.Show("称重数据异常 获取的称重数据为 " + strWeight + " 异常信息为 " + exX.ToString());
            }
            return weight;
        }

        /// <summary>
        /// Places a decimal point three digits from the right for texts of 1 to 5 characters: "5"
        /// gives "0.005", "25" gives "0.025", "250" gives "0.250", "1250" gives "1.250", "12500"
        /// gives "12.500". Longer or empty text is returned unchanged.
        /// </summary>
        private string GetCleanStr(string strWeight)
        {
            string weight = strWeight;
            if (weight.Length == 1)
            {
                weight = "0.00" + weight;
            }
            else if (weight.Length == 2)
            {
                weight = "0.0" + weight;
            }
            else if (weight.Length == 3)
            {
                weight = "0." + weight;
            }
            else if (weight.Length == 4)
            {
                weight = weight.Insert(1, ".");
            }
            else if (weight.Length == 5)
            {
                weight = weight.Insert(2, ".");
            }
            return weight;
        }

        #region 获取服务端返回的消息
        /// <summary>
        /// Parses the message as a JSON object and dispatches on its ServiceName: SortResult goes
        /// to processSlotMsg, curSortMode to processSortModeChange, and other names are ignored. A
        /// message that is not a JSON object, or has no ServiceName, throws and is dropped by the
        /// empty catch.
        /// </summary>
        private void OnServerMessage(object sender, EargsMessageReceives e)
        {
            try
            {
                //请求响应唯一标识
                string guid = e.MessageKey;

                //响应或者推送的内容
                string strMsg = e.Message;

                JObject o = (JObject)JsonConvert.DeserializeObject(strMsg);
                JToken serviceName = o["ServiceName"];

                switch (serviceName.ToString())
                {
                    case "SortResult":
                        processSlotMsg(strMsg);
                        break;
                    case "curSortMode":
                        processSortModeChange(strMsg);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 分拣结果信息以及快件重量等
        /// </summary>
        /// <param name="msg"></param>
        private void processSlotMsg(string msg)
        {
            try
            {
                // Every slot message is logged in full before any field is read.
                Logger.LogDebug("processSlotMsg", msg);
                JObject o = (JObject)JsonConvert.DeserializeObject(msg);
                // The fields are read by name. barcode, factualSlot and weight are needed by the
                // handler calls below, since calling ToString on a missing field throws, and the
                // message is then only logged.
                JToken jtFactSlot = o["factualSlot"];
                JToken jtFMsg = o["msg"];
                JToken weight = o["weight"];
                JToken barcode = o["barcode"];
                JToken packageCode = o["packageCode"];
                JToken sortModel = o["sortModel"];
                JToken isNeedVideo = o["isNeedVideo"];
                JToken jl = o["layer"];

                string fmsg = "";
                if (null != jtFMsg)
                {
                    fmsg = jtFMsg.ToString();
                }

                // A sortModel field replaces m_strMode, which changes how ProcessPackage treats
                // later overweight and zero-weight packages.
                string strModel = "";
                if (null != sortModel)
                {
                    strModel = sortModel.ToString();
                    m_strMode = strModel;
                }
                string curPackageCode = "";
                if (null != packageCode)
                {
                    curPackageCode = packageCode.ToString();
                }

                // "sto" is tested before "sf", so a mode containing both goes to handleStoMsg; a
                // missing sortModel falls through to handleBaishiMsg with an empty model string.
                if (null != sortModel && sortModel.ToString().Contains("sto"))
                {
                    handleStoMsg(barcode.ToString(), jtFactSlot.ToString(), weight.ToString(), fmsg, sortModel.ToString(), curPackageCode.ToString());
                }
               else if (null != sortModel && sortModel.ToString().Contains("sf"))
                {
                    handleSfMsg(barcode.ToString(), jtFactSlot.ToString(), weight.ToString(), fmsg, strModel);
                }
                else
                {
                    handleBaishiMsg(barcode.ToString(), jtFactSlot.ToString(), weight.ToString(), fmsg, strModel);
                }

                // An upload starts when isNeedVideo is present and not "0" and IsUseVC is above 0;
                // it runs on its own thread, so this handler does not wait for it.
                if (null != isNeedVideo && isNeedVideo.ToString() != "0" && RenbeviaParams.Instance.IsUseVC > 0)
                {
                    // The upload path is built from the bare barcode; uploadImg finds the photo
                    // ProcessImage saved under the longer name from getPicName.
                    string strpic = RenbeviaParams.Instance.strPicDir + barcode.ToString() + ".jpg";
                    HandleUploadImgThread(strpic);
                }

                //记录当前分拣的层数
                if (jl != null)
                {
                    // layer is parsed as an integer; a non-numeric value throws and is logged
                    // after the slot handling above has already run.
                    layer = Convert.ToInt32(jl.ToString());
                }
            }
            catch (Exception ex)
            {
                writeLog("processSlotMsg exception " + ex.ToString());
            }
        }

        /// <summary>
        /// 条码信息
        /// </summary>
        /// <param name="msg"></param>
        private void processScanResponse(string msg)
        {
            try
             {
                // Only logs the barcode of a scan response; a message without a barcode field
                // throws and is dropped by the empty catch.
                JObject o = (JObject)JsonConvert.DeserializeObject(msg);
                JToken barcode = o["barcode"];
                Logger.LogDebug("processScanResponse", "【MainWindow】： 收到服务端扫码响应 ." + barcode.ToString());
            }
            catch (Exception ex)
            {
            }
        }

        private void PlayCopyBarcodeErrorVoice()
        {
            try
            {
                // Same dispatcher pattern as the other voice methods, for the repeated-waybill
                // sound.
                if (!(this.CheckAccess()))
                {
                    this.Dispatcher.Invoke(delBarCodeCopiedVoice);
                }
                else
                {
                    soundPlayerCopy.Play();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PlayCopyBarcodeErrorVoice", "Catch an exception:" + ex.Message);
            }
        }

        #endregion

        #region 上传视频
        void HandleUploadImgThread(string strPic)
        {
            // Each upload gets a new thread, which is a foreground thread by default, so a pending
            // upload keeps the process alive after the window closes.
            Thread thread = new Thread(new ParameterizedThreadStart(HandleUploadImg));
            thread.Start(strPic);
        }
        void HandleUploadImg(object strpic)
        {
            try
            {
                // strpic is the path string passed to Thread.Start; a false result after all
                // attempts is only logged.
                bool isSucc = uploadImg(strpic.ToString());
                if (!isSucc)
                {
                    Logger.LogError("HandleUploadImg", "upload picture fail");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("HandleUploadImg", "Catch an Exception : " + ex.Message);
            }
        }

        private bool uploadImg(string strPicPath)
        {
            int uploadCount = 0;
            bool isSucc = false;
            // Tries at most four times and sleeps 1.5 s before every try, including the first, so
            // the first attempt happens at least 1.5 s after the request; four failures take about
            // 6 s plus the upload times.
            while (!isSucc && uploadCount < 4)
            {
                Thread.Sleep(1500);

                // getPicName's name starts with the barcode and an underscore.
                string[] savedPics = Directory.GetFiles(System.IO.Path.GetDirectoryName(strPicPath), System.IO.Path.GetFileNameWithoutExtension(strPicPath) + "_*.jpg");
                // When no matching saved file exists, the bare barcode path is passed on
                // unchanged; with several matches, the first one GetFiles returns is used.
                isSucc = FtpUploadProcess.Instance.uploadNoInfoImg(savedPics.Length > 0 ? savedPics[0] : strPicPath);
                uploadCount++;
            }
            return isSucc;
        }

        #endregion

        private void PlayUnbindErrorVoice()
        {
            try
            {
                // Same dispatcher pattern, playing the sound for a barcode with no bound slot.
                if (!(this.CheckAccess()))
                {
                    this.Dispatcher.Invoke(delReceiveSortCodeUnbindVoice);
                }
                else
                {
                    soundPlayerUnbind.Play();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PlayLockErrorVoice", "Catch an exception:" + ex.Message);
            }
        }

        private void writeLog(string logMsg)
        {
            // Builds a new record on each call, unlike WriteLog, always keyed Debug and ending the
            // message with CRLF.
            FileRecordInfo recordInfo = new FileRecordInfo();
            recordInfo.Key = "Debug";
            recordInfo.Msg = DateTime.Now.ToString() + " " + logMsg + "\r\n";
            FileRecordTask.OfferFileRecord(recordInfo);
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // The flag only stops the loops at their next check; the package thread may be
                // blocked in Take, so it is aborted and waited for until it has ended.
                isRunningDWS = false;
                // processPackageThread is null when initCamera did not start it, and then the
                // abort and the wait are skipped.
                if (processPackageThread != null)
                {
                    processPackageThread.Abort();
                    while (processPackageThread.IsAlive)
                    {
                        Thread.Sleep(100);
                    }
                }

                // If the wrapper was never created, dwsManager is null here and the exception is
                // swallowed by the empty catch.
                dwsManager.DetachCameraDisconnectCB();
                dwsManager.CodeHandle -= PackageInfoCallBack;
                dwsManager.CameraDisconnectEventHandler -= CameraDisconnectCallBack;

                // A failed StopApp is only logged; the window closes regardless.
                if (!dwsManager.StopApp())
                {
                    Logger.LogError("close 失败", "执行Stop失败. 请参考日志文件 /Log/Default/log");
                    return;
                }
            }
            catch (Exception ex)
            {

            }
        }


        private void clearAllInfo()
        {
            // Resets the barcode, weight, status and slot boxes; setting TxtWeight also clears
            // Weight, and the emptied slot box takes focus through UpdateTextBoxContent.
            UpdateBarSlot("");

            UpdateTextBoxContent(TxtWeight, "");
            UpdateTextBoxContent(TxtStatus, "");
            UpdateTextBoxContent(TxtSlot, "");
        }

        private string getRightFormatWeight(string strWeight)
        {
            string strRightFormatWeight = strWeight;

            return strRightFormatWeight;
        }

        private void createTxtFile(string strFileName)
        {
            try
            {
                // Replace swaps every ".jpg" in the path for ".txt". OpenOrCreate keeps an
                // existing file's contents, so the call only makes sure a .txt file with that name
                // exists.
                string strFileNameTxt = strFileName.Replace(".jpg", ".txt");
                FileStream fs = new FileStream(strFileNameTxt, System.IO.FileMode.OpenOrCreate);
                StreamWriter sw = new StreamWriter(fs);
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                Logger.LogError("createTxtFile", "createTxtFile : 异常信息为 " + ex.ToString());
            }
        }

        private void UpdateBarSlot(string strBarCode)
        {
            try
            {
                // Only the barcode box is written; any exception is ignored.
                UpdateTextBoxContent(TxtBarcode, strBarCode);

            }
            catch (Exception ex)
            {

            }
        }

        private void WriteLog(string logLevel, string logMsg)
        {
            try
            {

                // Levels other than "Debug" and "Error" are dropped; both levels reuse the shared
                // recordInfo field.
                logMsg = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff") + " " + logMsg;
                if (logLevel == "Debug")
                {
                    recordInfo.Key = "Debug";
                    recordInfo.Msg = logMsg;
                    FileRecordTask.OfferFileRecord(recordInfo);
                }
                else if (logLevel == "Error")
                {
                    recordInfo.Key = "Error";
                    recordInfo.Msg = logMsg;
                    FileRecordTask.OfferFileRecord(recordInfo);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>重设照片</summary>
        public void SetImageContent(System.Windows.Controls.Image img, string path)
        {
            try
            {
                // CurrentFilePath is set even if loading fails, so the next-image command retries
                // this same path.
                CurrentFilePath = path;
                int count = 0;
                // Waits up to 4 × 50 ms for the file to appear, then tries to load it anyway; the
                // sleep runs on the calling thread, which is the UI thread when reached through
                // UpdateImageContent.
                while (!File.Exists(path))
                {
                    if (count >= 4)
                    {
                        break;
                    }
                    Thread.Sleep(50);
                    count++;
                }

                BitmapImage source = GetBitmapImage(path);

                // The picture is wrapped in a TransformedBitmap with a 0° rotation, because
                // ImageRotate, ImageAmplify and ImageShrink act only when the current Source is a
                // TransformedBitmap.
                TransformedBitmap tBitmap = new TransformedBitmap();
                tBitmap.BeginInit();
                tBitmap.Source = source;
                RotateTransform transform = new RotateTransform(0);
                tBitmap.Transform = transform;
                tBitmap.EndInit();


                img.Source = tBitmap;
            }
            catch (Exception ex)
            {
                Logger.LogError("SetImageContent", "【LoadImage】：Catch an exception:" + ex.Message);
            }
        }

        public void ScrollPageUpImage()
        {
            try
            {
                ScrollImageContent.PageUp();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ScrollPageDownImage()
        {
            try
            {
                ScrollImageContent.PageDown();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ScrollPageLeftImage()
        {
            try
            {
                ScrollImageContent.PageLeft();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ScrollPageRightImage()
        {
            try
            {
                ScrollImageContent.PageRight();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ScrollUpImage()
        {
            try
            {
                // Two line steps per call, so each command moves the picture twice the
                // ScrollViewer's line distance.
                ScrollImageContent.LineUp();
                ScrollImageContent.LineUp();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ScrollDownImage()
        {
            try
            {
                ScrollImageContent.LineDown();
                ScrollImageContent.LineDown();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ScrollLeftImage()
        {
            try
            {
                ScrollImageContent.LineLeft();
                ScrollImageContent.LineLeft();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ScrollRightImage()
        {
            try
            {
                ScrollImageContent.LineRight();
                ScrollImageContent.LineRight();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public static BitmapImage GetBitmapImage(string path)
        {
            BitmapImage bitmapImage = null;
            try
            {
                // Returns null when the file cannot be read or decoded, after logging the failure;
                // a frozen image can also be used from threads other than the one that created it.
                bitmapImage = new BitmapImage();

                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = new MemoryStream(File.ReadAllBytes(path));
                bitmapImage.EndInit();

                //冻结图片，使加载后不再占用文件
                bitmapImage.Freeze();
            }
            catch (Exception ex)
            {
                Logger.LogError("GetBitmapImage", "【LoadImage】：Catch an exception:" + ex.Message);
            }

            return bitmapImage;
        }

        

        public void ImageRotate(int angle)
        {
            try
            {
                // Does nothing unless the shown Source is a TransformedBitmap, which
                // SetImageContent sets when a load succeeds.
                TransformedBitmap sbitmap = ImageContent.Source as TransformedBitmap;

                if (sbitmap == null)
                {
                    return;
                }

                // The new bitmap wraps the current one, so transforms add up: two calls give 180°,
                // and Amplify followed by Shrink gives 1.2 × 0.8 = 0.96 of the size, not the
                // original.
                TransformedBitmap tbn = new TransformedBitmap();
                tbn.BeginInit();
                tbn.Source = sbitmap;
                RotateTransform transform = new RotateTransform(angle);
                tbn.Transform = transform;
                tbn.EndInit();

                sbitmap.Source = null;

                GC.Collect();
                ImageContent.Source = tbn;
            }
            catch (Exception ex)
            {
                Logger.LogError("ImageRotate", "Catch an exception" + ex.Message);
            }
        }

        public void ImageAmplify()
        {
            try
            {
                TransformedBitmap sbitmap = ImageContent.Source as TransformedBitmap;

                if (sbitmap == null)
                {
                    return;
                }

                TransformedBitmap tbn = new TransformedBitmap();
                tbn.BeginInit();
                tbn.Source = sbitmap;
                // Each call scales the current view by 1.2, e.g. three calls give 1.2³ ≈ 1.73.
                ScaleTransform transform = new ScaleTransform();
                transform.ScaleX = 1.2;
                transform.ScaleY = 1.2;
                tbn.Transform = transform;
                tbn.EndInit();

                sbitmap.Source = null;

                ImageContent.Source = tbn;
            }
            catch (Exception ex)
            {
                Logger.LogError("ImageRotate", "Catch an exception" + ex.Message);
            }
        }

        public void ImageShrink()
        {
            try
            {
                TransformedBitmap sbitmap = ImageContent.Source as TransformedBitmap;

                if (sbitmap == null)
                {
                    return;
                }

                TransformedBitmap tbn = new TransformedBitmap();
                tbn.BeginInit();
                tbn.Source = sbitmap;
                // Each call scales the current view by 0.8, e.g. two calls give 0.64.
                ScaleTransform transform = new ScaleTransform();
                transform.ScaleX = 0.8;
                transform.ScaleY = 0.8;
                tbn.Transform = transform;
                tbn.EndInit();

                sbitmap.Source = null;

                ImageContent.Source = tbn;
            }
            catch (Exception ex)
            {
                Logger.LogError("ImageRotate", "Catch an exception" + ex.Message);
            }
        }

        private void CommandBinding_Next_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Reloads CurrentFilePath from disk, which shows the latest saved photo and drops any
            // rotation or zoom.
            SetImageContent(this.ImageContent, CurrentFilePath);
        }

        private void CommandBinding_Rotate_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ImageRotate(90);
        }

        private void CommandBinding_Amplify_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ImageAmplify();
        }


        private void CommandBinding_Shrink_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ImageShrink();
        }

        private void CommandBinding_PageUp_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The PageUp command scrolls by two lines through ScrollUpImage; these bindings do not
            // use the page-sized ScrollPage*Image methods.
            ScrollUpImage();
        }

        private void CommandBinding_PageDown_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ScrollDownImage();
        }

        private void CommandBinding_PageLeft_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ScrollLeftImage();
        }

        private void CommandBinding_PageRight_Image_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ScrollRightImage();
        }




        private void BtnRestartCamera_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every process named LabDHMV is killed before CameraPath is started again.
                KillProcess("LabDHMV");
                System.Diagnostics.Process.Start(RenbeviaParams.Instance.CameraPath.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogError("RestartCamera", "Catch an exception:" + ex.Message);
            }
        }

        private void KillProcess(string processName)
        {
            try
            {
                //获得本机的所有进程
                System.Diagnostics.Process[] myproc = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process item in myproc)
                {
                    // Matches the exact process name without extension; a Kill that throws ends
                    // the loop for the remaining processes, since the catch is outside it.
                    if (item.ProcessName == processName)
                    {
                        item.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("RestartCamera", "proname :" + processName + " 异常信息为 " + ex.ToString());
            }
        }


        #region 判断快递单类型

        private bool IsRightBarCode(string barCode)
        {
            // Any code containing "noread" anywhere is rejected; everything else, including empty
            // text, passes.
            if (barCode.Contains("noread"))
            {
                return false;
            }

            return true;
        }

        private bool CheckBarCodeTianTian(string barCode)
        {
            try
            {
                //天天快递长度为12位
                if (barCode.Length != 12)
                {
                    return false;
                }

                //前三位须在条码规则列表中
                string strPreNum = barCode.Substring(0, 3);
                // Length must be exactly 12, and the first three characters must be an entry of
                // PacketInfo.Instance.ArListBarRule; a null code throws and returns false through
                // the catch.
                if (!AlleRel.Bussiness.PacketInfo.Instance.ArListBarRule.Contains(strPreNum))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private bool CheckBarCodeSTO(string barCode)
        {
            bool result = false;
            try
            {
                //申通快递长度为12/13位
                if (barCode.Length < 12 || barCode.Length > 13)
                {
                    return false;
                }

                if (barCode.Length == 12)
                {

                    // A 12-character code passes on any listed prefix. A code starting with 4 that
                    // matched none of them passes unless its second character is also 4, e.g.
                    // "412345678901" passes and "441234567890" fails; any other 12-character code
                    // ends false.
                    if (barCode.StartsWith("268") ||
                        barCode.StartsWith("368") ||
                        barCode.StartsWith("468") ||
                        barCode.StartsWith("568") ||
                        barCode.StartsWith("668") ||
                        barCode.StartsWith("768") ||
                        barCode.StartsWith("868") ||
                        barCode.StartsWith("968") ||
                        barCode.StartsWith("588") ||
                        barCode.StartsWith("688") ||
                        barCode.StartsWith("888") ||
                        barCode.StartsWith("11") ||
                        barCode.StartsWith("22") 
                        || barCode.StartsWith("900"))
                    {
                        return true;
                    }
                    else if (barCode.StartsWith("4"))
                    {
                        //自定义快递单据
                        string strPreNum = barCode.Substring(1, 1);
                        if (strPreNum != "4")
                        {
                            return true;
                        }
                        return false;
                    }
                   
                }
                else if(barCode.Length == 13)
                {
                    //自定义申通：长度为13

                    if(barCode.StartsWith("33")||
                    barCode.StartsWith("44")||
                    barCode.StartsWith("55") ||
                    barCode.StartsWith("66") ||
                    barCode.StartsWith("77") ||
                    barCode.StartsWith("88") ||
                    barCode.StartsWith("99"))
                    {
                        // Among the repeated-digit prefixes, 668 and 888 are excluded and end
                        // false; the rest are checked by CheckNumberSTO, using characters 4 to 12
                        // as the nine weighted digits and the 13th as the check digit.
                        if(!barCode.StartsWith("668")&&
                            !barCode.StartsWith("888"))
                        {
                            string strPreTenNo = barCode.Substring(3, 9);
                            string strFlagBit = barCode.Substring(barCode.Length - 1);
                            return CheckNumberSTO(strPreTenNo, strFlagBit);
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("CheckBarCodeSTO","CheckBarCodeSTO :" + barCode + " 异常信息为 " + ex.ToString());
            }
            // result stays false, so every path that does not return true above, including
            // exceptions, ends here with false.
            return result;
        }

        //校验申通
        private bool CheckNumberSTO(string strPreTen, string flagBit)
        {
            int checkNumber = 0;
            try
            {
                char[] arrPreTen = strPreTen.ToCharArray();//按字符数组
                // The nine digits are weighted 7, 9, 5, 3, 2, 4, 6, 8, 9 in order; e.g.
                // "123456789" gives 7+18+15+12+10+24+42+64+81 = 273.
                int sum = Convert.ToInt32(arrPreTen[0].ToString()) * 7
                    + Convert.ToInt32(arrPreTen[1].ToString()) * 9
                    + Convert.ToInt32(arrPreTen[2].ToString()) * 5
                    + Convert.ToInt32(arrPreTen[3].ToString()) * 3
                    + Convert.ToInt32(arrPreTen[4].ToString()) * 2
                    + Convert.ToInt32(arrPreTen[5].ToString()) * 4
                    + Convert.ToInt32(arrPreTen[6].ToString()) * 6
                    + Convert.ToInt32(arrPreTen[7].ToString()) * 8
                    + Convert.ToInt32(arrPreTen[8].ToString()) * 9;

                // For 273, 273 % 11 = 9, so the check digit is 11 − 9 = 2. A remainder of 0 maps
                // to 5 and 1 maps to 0, so the result is always one digit, compared as text with
                // flagBit.
                int mod = sum % 11;
                checkNumber = mod;
                if (mod == 0)
                {
                    checkNumber = 5;
                }
                else if (mod == 1)
                {
                    checkNumber = 0;
                }
                else
                {
                    checkNumber = 11 - mod;
                }

                return checkNumber.ToString() == flagBit;
            }
            catch (Exception ex)
            {
                // A non-digit character makes Convert.ToInt32 throw, and fewer than nine
                // characters also throws; either is logged and returns false.
                Logger.LogError("CheckNumberSTO","CheckNumberSTO :" + strPreTen + " 异常信息为 " + ex.ToString());
            }
            return false;
        }
        #endregion

        #region 请求

        private void recordData(string strBarcode, string strWeight, string strNextStaCode)
        {
            // Codes under 10 characters are not stored.
            if (strBarcode.Length < 10)
            {
                return;
            }
            // An existing barcode only gets its weight updated; a new one is inserted with a fresh
            // GUID and an empty picture path.
            if (TransactionDatabase.Instance.isBarCodeExist(strBarcode))
            {
                if (strBarcode != "noread")
                {
                    updateWeightData(strBarcode, strWeight);
                }
            }
            else
            {
                string strGuid = Guid.NewGuid().ToString();
                BeanPacketInfo packInfoBean = new BeanPacketInfo();
                packInfoBean.barcode = strBarcode;
                packInfoBean.weight = strWeight;
                packInfoBean.picPath = "";
                packInfoBean.guid = strGuid;
                packInfoBean.nextStaCode = strNextStaCode;
                int iRet = TransactionDatabase.Instance.RecordPacketInfo(packInfoBean);
                // Failed inserts are kept in m_arListInsertFailData. While that list holds more
                // than 10 entries, every further failure marks the database as disconnected and
                // shows the alert again.
                if (iRet < 1)
                {

                    RenbeviaParams.Instance.m_arListInsertFailData.Add(packInfoBean);
                    if (RenbeviaParams.Instance.m_arListInsertFailData.Count > 10)
                    {
                        RenbeviaParams.Instance.IsDbConnect = false;
                        System.Windows.MessageBox.Show("严重错误，记录数据失败，请联系现场经理");
                    }
                }
            }
        }


        private void updateWeightData(string strBarcode, string strWeight)
        {
            TransactionDatabase.Instance.updatePackWeight(strBarcode, strWeight);
        }
        #endregion

        private void button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the typed barcode with TxtWeight's text as the weight. A code under 10
                // characters returns before the box is cleared, so the text stays; a send that
                // throws still clears it.
                Barcode = TxtBarcode.Text;
                if (Barcode.Length < 10)
                {
                    return;
                }
                AlleRel.Bussiness.PacketInfo.Instance.sendBarCode(Barcode, TxtWeight.Text);
            }
            catch (Exception exX)
            {
               
            }
            TxtBarcode.Text = "";
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <returns></returns>
        private Bitmap ResizeBitmap(ref Bitmap bmp)
        {
            try
            {
                double fixedValue = 0.5;//固定宽高比
                int newWidth = 0;
                int newHeight = 0;

                //宽高比计算
                if (Math.Round((double)bmp.Width / (double)bmp.Height, 2) > fixedValue)
                {
                    newHeight = bmp.Height;
                    newWidth = (int)(newHeight * fixedValue);
                }
                else
                {
                    newWidth = bmp.Width;
                    newHeight = (int)Math.Round((newWidth / fixedValue), 0);
                }
                // The output size is fixed at 1024 × 682 here, and DrawImage stretches the whole
                // source into it; e.g. a 2048 × 1536 photo is scaled by 0.5 across and about 0.44
                // down.
                newWidth = 1024;
                newHeight = 682;
                //图像压缩算法
                Bitmap newBitmap = new Bitmap(newWidth, newHeight);

                using (Graphics g = Graphics.FromImage(newBitmap))
                {
                    // The caller keeps ownership of bmp and only the new bitmap is returned; any
                    // exception returns null, which ProcessImage logs and skips.
                    g.DrawImage(bmp, new Rectangle(0, 0, newWidth, newHeight), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                }
                return newBitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void BtnUploadItems_Click(object sender, RoutedEventArgs e)
        {
            // Sets UploadQueryFromButtonClick and clears the uploading flag on FtpUploadProcess
            // before calling FileUpload on the UI thread.
            FtpUploadProcess.Instance.UploadQueryFromButtonClick = true;
            FtpUploadProcess.Instance.uploading = false;
            FtpUploadProcess.Instance.FileUpload();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private bool ImpIsNum(string srcStr)
        {
            // Accepts one or more digits; .NET's \d also matches non-ASCII decimal digits and $
            // allows one trailing newline, so "123\n" passes while "" and "12a" fail.
            Regex checkNum = new Regex(@"^\d+$");
            if (checkNum.IsMatch(srcStr))
            {
                return true;
            }
            else
                return false;
        }

        private void TxtBarcode_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter in the barcode box does the same as the send button; e is passed as null,
                // which button_Click does not use.
                button_Click(this, null);
            }
        }

        /// <summary>
        /// Data from one wrapper event, queued in packageItems. Weight is the raw integer that
        /// ProcessPackage divides by 1000, and OriginalImage is the photo that ProcessImage saves.
        /// </summary>
        public class PackageInfo
        {
            public string CameraID;
            public int OutputResult;
            public List<string> CodeList;
            public List<System.Drawing.Point[]> AreaList;
            public int Weight;
            public VslbVolumeInfo VolumeInfo;
            public Bitmap OriginalImage;
            public Bitmap WaybillImage;
            public DateTime ReceiveCodeTime;
            public long CodeTimeStamp;
        }

        /// <summary>
        /// Return codes of the wrapper's Initialization and Start, compared as ints in initCamera;
        /// 0 is success and each failure code is negative.
        /// </summary>
        private enum InitStatus : int
        {
            StatusSuccess = 0,
            StatusNoEncryptedDog = -1,
            StatusAlgorithmError = -2,
            StatusModulReadCodeError = -3,
            StatusModulReadWeightError = -4,
            StatusCodeRuleFilterError = -5,
            StatusModuleOutputError = -6,
            Status3DCameraError = -7,
            StatusCarmeraCountError = -8,
            StatusCFGError = -9,
            StatusInitialAgainError = -10,
        }
    }
}
