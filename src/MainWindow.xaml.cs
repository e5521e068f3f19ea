/*
 * Main window of a parcel scanning station: it starts a camera-and-scale SDK through
 * LogisticsWrapper, turns each package callback into a barcode-and-weight send, and shows server
 * results, voices and running statistics. Package data goes from PackageInfoCallBack into the
 * bounded packageItems queue. The ProcessPackage background thread filters and sends it, then
 * queues the original image in imageCacheQueue for the ProcessImage thread, which saves and shows
 * a resized picture. Server replies and sort events arrive as events and are routed to handlers
 * that fill text boxes and play sounds. Text, image, lamp and voice updates go through helper
 * methods that re-invoke themselves on the UI thread with delegates created in MainWindow_Loaded,
 * which runs before the worker threads start. A server time tick refreshes the status lamps,
 * efficiency, working time, disk use and picture count.
 */
using LogisticsBaseCSharp;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using AlleRel.Bussiness;
using AlleRel.Common;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Database.Beans;
using AlleRel.FileInterface;
using AlleRel.FileUpload;
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using AlleRel.Transaction.Impl;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlleRel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Signature of PBoxShow, so that a worker thread can re-invoke it on the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void DelPBoxShow(System.Windows.Controls.Image pbox, string imageKey);

        /// <summary>
        /// Assigned in MainWindow_Loaded, so it is set only after that handler has run.
        /// </summary>
        private DelPBoxShow delPBoxShow;

        private delegate void DelUpdateButtonContent(Button btn, string value);

        /// <summary>
        /// Cached delegate that UpdateButtonContent passes to the dispatcher when it is called off
        /// the UI thread.
        /// </summary>
        private DelUpdateButtonContent delUpdateButtonContent;

        private delegate void DelUpdateTextBoxContent(TextBox txb, string value);

        /// <summary>
        /// Cached delegate that UpdateTextBoxContent hands to Dispatcher.Invoke; it is used by
        /// every worker-thread text update.
        /// </summary>
        private DelUpdateTextBoxContent delUpdateTextBoxContent;

        private delegate void DelUpdateImageContent(System.Windows.Controls.Image img, string value);

        private DelUpdateImageContent delUpdateImageContent;

        /// <summary>
        /// Parameterless signature shared by the six voice delegates below; each of them re-enters
        /// its Play method on the UI thread.
        /// </summary>
        private delegate void DelSafeHandleControl();

        private DelSafeHandleControl delReceiveSortCodeSuccessVoice;

        private DelSafeHandleControl delReceiveSortCodeFailedVoice;

        private DelSafeHandleControl delReceiveSortCodeTongHangVoice;

        private DelSafeHandleControl delReceiveSortCodeLockVoice;

        private DelSafeHandleControl delReceiveSortCodeUnbindVoice;

        private DelSafeHandleControl delBarCodeCopiedVoice;

        /// <summary>
        /// Path of the picture last saved or shown. ProcessImage sets it to the new file,
        /// SetImageContent sets it to whatever it loads, and the next-image command reloads from
        /// it.
        /// </summary>
        public string CurrentFilePath { get => currentFilePath; set => currentFilePath = value; }

        /// <summary>
        /// Barcode last sent to the server. ProcessPackage and button_Click set it, ProcessImage
        /// names the saved picture after its value at dequeue time, and the six-argument
        /// handleStoMsg uses it in its log lines.
        /// </summary>
        public string Barcode { get; private set; }

        /// <summary>
        /// Mirrors the text last written to TxtWeight; UpdateTextBoxContent keeps the two in step.
        /// </summary>
        public string Weight { get; private set; }

        public string PicPath { get; private set; }

        private MediaPlayer player = new MediaPlayer();

        private string currentFilePath = "";

        /// <summary>
        /// Relative to the working directory; MainWindow_Loaded resolves it with Path.GetFullPath
        /// before it builds the bitmap.
        /// </summary>
        private const string pathGreen = "./Resources/green_32.png";

        private const string pathRed = "./Resources/red_32.png";

        private BitmapImage bitmapGreen;

        private BitmapImage bitmapRed;

        /// <summary>
        /// Counts results shown by the server reply handlers. It is separate from sentCount, which
        /// counts barcodes sent.
        /// </summary>
        int sortCount = 0;

        string lastValidBarCode = "";

        /// <summary>
        /// One player for each outcome voice; MainWindow_Loaded points each one at a file under
        /// ./Voice whose name comes from RenbeviaParams.
        /// </summary>
        private SoundPlayer soundPlayerSuccess = new SoundPlayer();

        private SoundPlayer soundPlayerFailed = new SoundPlayer();

        private SoundPlayer soundPlayerTonghang = new SoundPlayer();

        private SoundPlayer soundPlayerLock = new SoundPlayer();

        private SoundPlayer soundPlayerUnbind = new SoundPlayer();

        private SoundPlayer soundPlayerCopy = new SoundPlayer();

        public ArrayList ArListBarRule = new ArrayList();

        private string strOpOrgId = string.Empty;

        private string strOpCode = string.Empty;

        private string strMethodName = "message.action";

        private string strServerAddr = string.Empty;

        private Hashtable htBarcodes = new Hashtable();

        private FileRecordInfo recordInfo = new FileRecordInfo();

        ArrayList m_arList_sorted = new ArrayList();

        ArrayList m_arListImg = new ArrayList();

        /// <summary>
        /// Drive letter without a colon. GetHardDiskSpace and GetHardDiskFreeSpace append a colon
        /// and a backslash before they compare it with DriveInfo.Name.
        /// </summary>
        public string diskName = "D";

        /// <summary>
        /// Set to false the first time low free space is reported, so the clean-up prompt appears
        /// at most once per run.
        /// </summary>
        private bool diskWarning = true;

        /// <summary>
        /// Free bytes on diskName. RefreshDiskUsageHandler refreshes it on one tick in every 21.
        /// </summary>
        public float diskFree;

        private float diskTotal;

        /// <summary>
        /// Return codes of LogisticsWrapper.Initialization and Start, which initCamera maps to
        /// messages. 0 is success and every failure value is negative.
        /// </summary>
        private enum InitStatus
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
            StatusInitialAgainError = -10
        }

        /// <summary>
        /// Hand-off between the SDK callback and the ProcessPackage thread. With a bound of 10000,
        /// Add blocks the callback thread once that many packages are waiting, and Take blocks the
        /// consumer while the collection is empty.
        /// </summary>
        BlockingCollection<PackageInfo> packageItems = new BlockingCollection<PackageInfo>(10000);
        /// <summary>
        /// Maps a barcode to its weight text; getPicName reads it to put a weight into the picture
        /// name.
        /// </summary>
        private Hashtable htWayBillWeight = new Hashtable();

        private LogisticsWrapper dwsManager;

        /// <summary>
        /// Both worker threads loop while isRunningDWS is true, and they are created only after the
        /// SDK has started successfully.
        /// </summary>
        private Thread processPackageThread;

        private Thread processImageThread;

        /// <summary>
        /// Set to true once the SDK has started and the worker threads exist. Clearing it lets
        /// their loops end, and initCameraNoSoftDog returns early while it is true.
        /// </summary>
        private bool isRunningDWS;

        /// <summary>
        /// Drives the camera status lamp in UpdateStatusLabels.
        /// </summary>
        private bool isCameraStart;

        private int timerCount = 0;

        /// <summary>
        /// Counts server ticks so that the disk is read only on every 21st tick.
        /// </summary>
        private int timerCountDisk = 0;
        private int lastPackOnCount = 0;

        /// <summary>
        /// Barcode of the previous send; ProcessPackage refuses to send the same code twice in a
        /// row. It is static, so every instance shares it.
        /// </summary>
        private static string lastcode = string.Empty;
        /// <summary>
        /// Per-minute success counts keyed "yyyy-MM-dd HH:mm". The barcodeCheck branch fills it,
        /// and RefreshEfficiencyHandler reads each minute's count one minute later.
        /// </summary>
        Hashtable htEffi = new Hashtable();

        /// <summary>
        /// Original images waiting for ProcessImage. ProcessPackage enqueues at most one per
        /// barcode, and ProcessImage trims the queue when it holds more than 15.
        /// </summary>
        private ConcurrentQueue<RawImage> imageCacheQueue = new ConcurrentQueue<RawImage>();
        /// <summary>
        /// Number of barcodes that ProcessPackage has sent, shown in TxtStatics.
        /// </summary>
        private static int sentCount = 0;

        string m_strMode = "arrive";

        /// <summary>
        /// Picture counter shown by RefreshPictureCountHandler. DeleteExpiredPicture lowers it by
        /// one for each file it tries to delete.
        /// </summary>
        public static int pictureTotal = 0;

        /// <summary>
        /// Set when the window object is created; RefreshWorkTimeHandler shows the time elapsed
        /// since then.
        /// </summary>
        private DateTime startTime = DateTime.Now;

        #region bacode
        private Hashtable m_htBarCodes = new Hashtable();
        private Hashtable m_htCareWeightBarcodes = new Hashtable();

        private Hashtable m_htReqAndRes = new Hashtable();


        private Hashtable htBarcodeFilter = new Hashtable();
        /// <summary>
        /// Barcodes whose picture is treated as already saved; ProcessImage skips saving when the
        /// current barcode is a key here.
        /// </summary>
        private Hashtable htBarcodeSaved = new Hashtable();


        /// <summary>
        /// Last barcode sent; ProcessPackage skips any new barcode that occurs as a substring of
        /// it.
        /// </summary>
        private string strSendedBarCode = "";
        /// <summary>
        /// Layer number that getPicName writes into picture names.
        /// </summary>
        int layer = 1;

        Hashtable htWeightTime = new Hashtable();

        private Hashtable htBarcodeScaned = new Hashtable();
        private Hashtable htBarcodeWeighted = new Hashtable();

        /// <summary>
        /// Code combinations that were rejected because one package carried more than one valid
        /// barcode, keyed by the comma-joined codes.
        /// </summary>
        private Hashtable htMultiBarcodeCheck = new Hashtable();
        /// <summary>
        /// How often each code list arrived with near-zero weight; ProcessPackage uses this count
        /// to decide when to substitute a random weight.
        /// </summary>
        private Hashtable htBarcodeZeroWeight = new Hashtable();
        #endregion

        public MainWindow()
        {
            InitializeComponent();

            WriteLog("Debug", "initcamera");
            // This runs first so that RenbeviaParams.Instance.strPicDir is set before anything
            // saves or deletes pictures.
            initImgDir();
            // A count above one means another AlleRel process is already running besides this one.
            // The window then closes without showing the login.
            var pName = System.Diagnostics.Process.GetProcessesByName("AlleRel");
            if (pName.ToList().Count > 1)
            {
                MessageBox.Show("应用已启动");
                this.Close();
                return;
            }
            // The login dialog is modal, and any result other than true closes the window.
            AlleRel.Views.Dialog.LoginDialog loginDialog = new AlleRel.Views.Dialog.LoginDialog();
            loginDialog.ShowDialog();
            if (loginDialog.DialogResult != true)
            {
                this.Close();
            }
        }

        #region 窗体加载事件
        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both lamp bitmaps must exist before the first PBoxShow call, which falls back to
                // the red one for unknown keys.
                string strPath = System.IO.Path.GetFullPath(pathGreen);
                bitmapGreen = new BitmapImage(new Uri(strPath));
                strPath = System.IO.Path.GetFullPath(pathRed);
                bitmapRed = new BitmapImage(new Uri(strPath));
                // These two calls run on the UI thread, so PBoxShow does not need delPBoxShow,
                // which is assigned just below.
                PBoxShow(CameraStatus, "red");
                PBoxShow(ServerStatus, "red");
                // The cross-thread delegates are created here, before initCameraNoSoftDog starts
                // the worker threads that call the update and voice methods.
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

                // On each tick the status lamps refresh. Server messages go to OnServerMessage and
                // sort events go to Instance_OnSortMessageEvent.
                ServerTimeTickManager.Instance.OnServerTimeTickEvent += ServerTimeTickEventHandler;
                MessageProClient.Instance.OnMessageEvent += OnServerMessage;
                MessageHKProClient.Instance.OnSortMessageEvent += Instance_OnSortMessageEvent;

                //显示首页
                if (ImageContent != null)
                {
                    // desk.jpg in the working directory is shown until the first package picture
                    // arrives.
                    string path = Environment.CurrentDirectory;
                    this.SetImageContent(ImageContent, path + "\\desk.jpg");
                }

                soundPlayerSuccess.SoundLocation = "./Voice/" + RenbeviaParams.Instance.SuccessVoiceFileName;

                soundPlayerFailed.SoundLocation = "./Voice/" + RenbeviaParams.Instance.FailedVoiceFileName;

                soundPlayerTonghang.SoundLocation = "./Voice/" + RenbeviaParams.Instance.TonghangVoiceFileName;

                soundPlayerLock.SoundLocation = "./Voice/" + RenbeviaParams.Instance.LockVoiceFileName;

                soundPlayerUnbind.SoundLocation = "./Voice/" + RenbeviaParams.Instance.UnbindVoiceFileName;

                soundPlayerCopy.SoundLocation = "./Voice/" + RenbeviaParams.Instance.CopyVoiceFileName;

                diskName = RenbeviaParams.Instance.diskName;

                // The total size is read only once, here; GetHardDiskSpace returns 0 when no drive
                // matches diskName.
                diskTotal = GetHardDiskSpace(diskName);

            }
            catch (System.Exception ex)
            {
                Logger.LogError("MainWindowLoaded", "Catch an exception:" + ex.Message);
            }
            // These steps run even when the block above throws, so the SDK starts and the tick
            // handlers attach even if a picture or voice setting fails.
            RenbeviaParams.Instance.AppMainWindow = this;
            // Starts the SDK and, on success, the two worker threads.
            initCameraNoSoftDog();

            UpdateTextBoxContent(this.PlatId, RenbeviaParams.Instance.PlatID);

            // Four more tick handlers refresh efficiency, working time, disk use and the picture
            // count.
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += this.RefreshEfficiencyHandler;
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += this.RefreshWorkTimeHandler;
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += this.RefreshDiskUsageHandler;
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += this.RefreshPictureCountHandler;
            // Starts the picture upload thread, which Window_Closed stops with shutdownThread.
            PicUploadThread.Instance.initUploadThread();

        }

        private void Instance_OnSortMessageEvent(object sender, EargsSortMessageReceived e)
        {
            // Sort events are handled by MessageKey. barcodeCheck shows the check result and
            // counts successes per minute, and PackOff forwards a drop report. Other keys are
            // ignored, and every exception is swallowed.
            try
            {
                if (e.MessageKey == "barcodeCheck")
                {
                    SortInfo sortInfo = e.Message;
                    // A check succeeds when a chute list came back or the check flag is set. For
                    // example, an empty chute list with checkResult true still counts as a
                    // success.
                    if (sortInfo.chuteList != "" || sortInfo.checkResult)
                    {
                        UpdateTextBoxContent(TxtSlot, sortInfo.chuteList);
                        PlayReceiveSuccessVoice();
                        UpdateTextBoxContent(TxtStatus, "成功");
                        // Reports the trigger to the monitor with a count of 1 and the station
                        // number parsed from PlatID. A non-numeric PlatID throws, and the
                        // per-minute count below is then skipped.
                        PacketInfo.Instance.handleHKTriggerToMonitor(sortInfo.barcodeList, 1, Convert.ToInt32(RenbeviaParams.Instance.PlatID));
                        String strCurMinutes = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

                        // The first success in a minute creates the key with 1 and each later one
                        // adds one, so 42 successes between 10:15 and 10:16 leave 42 under the
                        // 10:15 key.
                        if (!htEffi.ContainsKey(strCurMinutes))
                        {
                            htEffi[strCurMinutes] = 1;
                        }
                        else
                        {
                            htEffi[strCurMinutes] = Convert.ToInt32(htEffi[strCurMinutes].ToString()) + 1;
                        }
                    }
                    else
                    {
                        PlayReceiveErrorVoice();
                        UpdateTextBoxContent(TxtStatus, "失败");
                    }
                }


                if (e.MessageKey == "PackOff")
                {
                    SortInfo sortInfo = e.Message;
                    handlePackOff(sortInfo);
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void handlePackOff(SortInfo sortInfo)
        {
            try
            {
                String strSerial = sortInfo.barcodeList;
                // Only serials that PacketInfo already maps to a barcode are forwarded, with the
                // car ID and drop slot parsed as integers.
                if (PacketInfo.Instance.htSerialBarcode.ContainsKey(strSerial))
                {
                    PacketInfo.Instance.handlePackoffToMonitor(strSerial, Convert.ToInt32(sortInfo.carID), Convert.ToInt32(sortInfo.dropSlot));
                }
            }
            catch (Exception ex)
            {

            }
        }


        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Logs out before the session ends unless that has already happened. hasLoginOut stops
            // this handler and Window_Closing from sending the request twice.
            if (!RenbeviaParams.Instance.hasLoginOut)
            {
                loginOut();
            }

            //给出提示，注销无效
            MessageBox.Show("是否允许系统注销！", "系统提示", MessageBoxButton.YesNo);
        }

        private void showWeightAdjustPrompt()
        {
            // Asks the operator to calibrate the scale; the answer is not read.
            MessageBox.Show("请正式操作前先进行标定？", "重量标定", MessageBoxButton.YesNo);
        }


        private void RefreshDiskUsageHandler(object sender, EargsTimeTick args)
        {
            try
            {
                // timerCountDisk climbs from 0 to 20 over twenty ticks, and the twenty-first tick
                // resets it and does the work, so the disk is checked on one tick in every 21.
                if (timerCountDisk < 20)
                {
                    timerCountDisk++;
                }
                else
                {
                    timerCountDisk = 0;
                    diskFree = GetHardDiskFreeSpace(diskName);
                    // Free space as a fraction of the total size read at load, then turned into a
                    // percentage. For example, 120 units free out of 400 gives 30.
                    float freePercent = diskFree / diskTotal;

                    freePercent = freePercent * 100;

                    // Keeps the first two characters of the number, so 45.678 becomes "45%".
                    string strFreePer = freePercent.ToString().Substring(0, 2) + "%";
                    UpdateTextBoxContent(DiskUsage, strFreePer);
                    // Below 10 percent the operator is asked once, and answering yes deletes up to
                    // 5000 pictures.
                    if (freePercent < 10 && diskWarning)
                    {

                        diskWarning = false;
                        if (MessageBoxResult.Yes == MessageBox.Show("空闲磁盘空间过小，是否删除磁盘部分图片以保证正常作业？", "清理图片", MessageBoxButton.YesNo))
                        {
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

        private void DeleteExpiredPicture(int sum)
        {
            try
            {

                // Deletes at most sum files from the picture folder, in the order that GetFiles
                // returns them. The path is joined by plain concatenation, so strPicDir must end
                // in a backslash, as initImgDir sets it.
                string srcPath = RenbeviaParams.Instance.strPicDir;
                DirectoryInfo dirInfo = new DirectoryInfo(srcPath);
                int count = 0;
                FileInfo[] fList = dirInfo.GetFiles();
                count = fList.Length;
                for (int i = 0; i < count; i++)
                {
                    if (i >= sum)
                    {
                        break;
                    }
                    // The counter drops before each delete, so a delete that throws has still
                    // lowered it, and the exception ends the loop.
                    pictureTotal--;
                    System.IO.File.Delete(srcPath + fList[i].Name);
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("DeleteExpiredPicture", ex.ToString());
            }
        }

        private void RefreshPictureCountHandler(object sender, EargsTimeTick args)
        {
            // Shows pictureTotal followed by a unit character on every tick.
            String strVal = pictureTotal + "张";
            UpdateTextBoxContent(pictureCount, strVal);
        }

        private void RefreshEfficiencyHandler(object sender, EargsTimeTick args)
        {
            String strCurMinutes;
            DateTime dt = DateTime.Now;
            // Reads the count for the previous full minute and multiplies it by 60 to get an
            // hourly rate. For example, 42 successes at 10:15 show 2520 during 10:16. A minute
            // without successes leaves the last figure on screen.
            dt = dt.AddMinutes(-1);
            strCurMinutes = dt.ToString("yyyy-MM-dd HH:mm");
            if (htEffi.ContainsKey(strCurMinutes))
            {
                int vol = Convert.ToInt32(htEffi[strCurMinutes].ToString()) * 60;
                String strVal = vol.ToString() + "件/时";
                UpdateTextBoxContent(Efficiency, strVal);
            }
        }

        private void RefreshWorkTimeHandler(object sender, EargsTimeTick args)
        {
            DateTime current = DateTime.Now;
            // Formats the time elapsed since startTime as HH:MM:SS, with each part padded to two
            // digits, so 1 h 5 min 7 s gives 01:05:07. TimeSpan.Hours leaves out whole days, so
            // after 24 hours the hour part starts again from 00.
            TimeSpan workTime = current.Subtract(startTime);

            int hour = workTime.Hours;
            int minute = workTime.Minutes;
            int second = workTime.Seconds;

            string sHour = hour.ToString();
            string sMin = minute.ToString();
            string sSec = second.ToString();
            if (hour >= 0 && hour <= 9)
            {
                sHour = "0" + hour.ToString();
            }
            if (minute >= 0 && minute <= 9)
            {
                sMin = "0" + minute.ToString();
            }
            if (second >= 0 && second <= 9)
            {
                sSec = "0" + second.ToString();
            }

            string strTime = sHour + ":" + sMin + ":" + sSec;
            UpdateTextBoxContent(WorkingTime, strTime);


        }

        private static float GetHardDiskSpace(string str_HardDiskName)
        {
            // Returns the total size in bytes of the drive named by the letter plus a colon and a
            // backslash, as a float. It returns 0 when no drive matches.
            float totalSize = 0;
            str_HardDiskName = str_HardDiskName + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    totalSize = drive.TotalSize;
                }
            }
            return totalSize;
        }

        private static float GetHardDiskFreeSpace(string str_HardDiskName)
        {
            // Same lookup as GetHardDiskSpace, but it reads DriveInfo.TotalFreeSpace.
            float freeSpace = 0;
            str_HardDiskName = str_HardDiskName + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    freeSpace = drive.TotalFreeSpace;
                }
            }
            return freeSpace;
        }
        #endregion

        #region Camera Init

        private void initImgDir()
        {
            try
            {
                // Sets strPicDir to the pic folder under the working directory, with the trailing
                // backslash that DeleteExpiredPicture and ProcessImage rely on when they join file
                // names. The folder is created if missing, and errors are ignored.
                string path = System.Environment.CurrentDirectory + "\\pic";
                RenbeviaParams.Instance.strPicDir = path + "\\";
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {

            }
        }

        public void initCameraNoSoftDog()
        {
            try
            {
                // A second call while the SDK is running does nothing, so the worker threads are
                // never started twice.
                if (this.isRunningDWS)
                {
                    return;
                }
                this.dwsManager = new LogisticsWrapper();
                String strErr = "";
                // The configuration path is relative to the working directory. Any non-zero result
                // is shown with its ErrorInfo text, and start-up stops before any thread exists.
                int res = this.dwsManager.Initialization(@".\Cfg\LogisticsBase.cfg");
                if (res != 0)
                {
                    strErr = ErrorInfo.GetErrorMessage(res);
                    MessageBox.Show(strErr);
                    Logger.LogError("", "[dwsManager.Initialization]After dwsManager.Initialization return ret:" + res + ",ret info:" + strErr);
                    return;
                }
                // The disconnect callback is attached before Start and detached again below if
                // Start fails.
                this.dwsManager.AttachCameraDisconnectCB();
                this.dwsManager.CameraDisconnectEventHandler += this.CameraDisconnectCallBack;
                res = this.dwsManager.Start();
                strErr = ErrorInfo.GetErrorMessage(res);
                if (res != 0)
                {
                    MessageBox.Show(strErr);
                }


                // Package callbacks are subscribed only after Start has succeeded.
                if (res == 0)
                {
                    this.dwsManager.CodeHandle += this.PackageInfoCallBack;
                }
                else
                {

                    // When Start fails, StopApp runs on a pool task that is waited for, so this
                    // method returns only after the stop attempt ends. A failed stop is only
                    // logged.
                    this.dwsManager.DetachCameraDisconnectCB();
                    this.dwsManager.CameraDisconnectEventHandler -= this.CameraDisconnectCallBack;
                    Task task = Task.Factory.StartNew(() =>
                    {
                        if (!this.dwsManager.StopApp())
                        {
                            Logger.LogDebug(DateTime.Now.ToLongTimeString(), "执行Stop失败. 请参考日志文件 /Log/Default/log");
                            return;
                        }

                    });
                    task.Wait();

                    return;
                }


                // isRunningDWS is set before the threads start, because both loops exit as soon as
                // they read it as false.
                this.isCameraStart = true;
                this.isRunningDWS = true;
                this.processPackageThread = new Thread(this.ProcessPackage);
                this.processPackageThread.IsBackground = true;
                this.processPackageThread.Start();
                this.processImageThread = new Thread(this.ProcessImage);
                this.processImageThread.IsBackground = true;
                this.processImageThread.Start();
                Logger.LogDebug(DateTime.Now.ToLongTimeString(), " 启动DWS成功");
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("初始化相机异常 " + ex.ToString());
            }
        }
        public void initCamera()
        {
            try
            {
                this.dwsManager = new LogisticsWrapper();

                int res = this.dwsManager.Initialization(@".\Cfg\LogisticsBase.cfg");
                // Alternative start-up that turns each InitStatus code into its own message.
                // Configuration and repeated-initialisation errors stop before Start. Other
                // non-zero Start results show their message, if the code is known, and return
                // without starting threads.
                if (res == (int)InitStatus.StatusCFGError)
                {
                    MessageBox.Show(" 加载配置文件失败，请确认配置文件存在，并有效性");
                    return;
                }

                if (res == (int)InitStatus.StatusInitialAgainError)
                {
                    MessageBox.Show(" SDK多次初始化异常");
                    return;
                }
                this.dwsManager.AttachCameraDisconnectCB();
                res = this.dwsManager.Start();

                if (res == (int)InitStatus.StatusNoEncryptedDog)
                {
                    MessageBox.Show(" 未检测到加密狗，请检测加密狗是否插入主机，并重启软件");
                }
                else if (res == (int)InitStatus.StatusAlgorithmError)
                {
                    MessageBox.Show(" 算法初始化失败（一维码/清晰度抠面单），并重启软件");
                }
                else if (res == (int)InitStatus.StatusModulReadCodeError)
                {
                    MessageBox.Show(" 读码模块初始化失败，并重启软件");
                }
                else if (res == (int)InitStatus.StatusModulReadWeightError)
                {
                    MessageBox.Show(" 串口称打开失败，请确认串口是否被占用或是否存在，并重启软件");
                }
                else if (res == (int)InitStatus.StatusCodeRuleFilterError)
                {
                    MessageBox.Show(" 条码过滤规则模块初始化失败，并重启软件");
                }
                else if (res == (int)InitStatus.StatusModuleOutputError)
                {
                    MessageBox.Show(" 输出规则模块初始化失败，并重启软件");
                }
                else if (res == (int)InitStatus.Status3DCameraError)
                {
                    MessageBox.Show(" 3D测体积相机初始化失败，并重启软件");
                }
                else if (res == (int)InitStatus.StatusCarmeraCountError)
                {
                    MessageBox.Show(" 相机个数少于指定数量，请检查所有相机是否正常连接，并重启软件");
                }


                // Here the package and disconnect handlers are both subscribed only on success,
                // and nothing is stopped when Start fails.
                if (res == 0)
                {
                    this.dwsManager.CodeHandle += this.PackageInfoCallBack;
                    this.dwsManager.CameraDisconnectEventHandler += this.CameraDisconnectCallBack;
                }
                else
                {

                    return;
                }

                this.isCameraStart = true;
                this.isRunningDWS = true;
                this.processPackageThread = new Thread(this.ProcessPackage);
                this.processPackageThread.IsBackground = true;
                this.processPackageThread.Start();
                this.processImageThread = new Thread(this.ProcessImage);
                this.processImageThread.IsBackground = true;
                this.processImageThread.Start();
                Logger.LogDebug(DateTime.Now.ToLongTimeString(), " 启动DWS成功");

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("初始化相机异常 " + ex.ToString());
            }
        }

        public delegate void SafeImageHandler(System.Drawing.Image imageContent);


        void ProcessImage()
        {
            try
            {
                // Polls every 15 ms while isRunningDWS is true, and each pass handles at most one
                // queued image.
                while (this.isRunningDWS)
                {
                    try
                    {
                        if (imageCacheQueue.Count > 0)
                        {
                            // The file name comes from the Barcode property as it stands just
                            // before the image is taken from the queue, because RawImage carries
                            // no barcode of its own.
                            String pkey = this.Barcode;
                            Logger.LogError("出队列之前图片数量 " + imageCacheQueue.Count, "ProcessImage");
                            imageCacheQueue.TryDequeue(out RawImage e);
                            Logger.LogError("出队列之后图片数量 " + imageCacheQueue.Count, "ProcessImage");
                            Logger.LogError("出队列之后对应的条码 " + pkey, "ProcessImage");

                            Bitmap bmp = null;

                            // Saves only when the key is longer than 10 characters and not already
                            // in htBarcodeSaved; otherwise the dequeued image is dropped without
                            // being saved.
                            if (pkey.Length > 10 && !htBarcodeSaved.ContainsKey(pkey))
                            {
                                // The file name is the barcode plus .jpg, inside strPicDir.
                                string filename = pkey + ".jpg";
                                this.CurrentFilePath = RenbeviaParams.Instance.strPicDir + filename;


                                try
                                {
                                    // CreateImage builds a bitmap from the raw SDK buffer and
                                    // ResizeBitmap returns a 1024 by 682 copy. The full-size
                                    // bitmap is disposed at once to release its memory.
                                    Bitmap full = (Bitmap)CreateImage(e);
                                    bmp = ResizeBitmap(ref full);
                                    full.Dispose();
                                    bmp.Save(this.CurrentFilePath);
                                    // UpdateImageContent marshals to the UI thread and shows the
                                    // file just saved.
                                    UpdateImageContent(ImageContent, CurrentFilePath);

                                    if (bmp == null)
                                    {
                                        Logger.LogError("e.waybillImage is null ", this.CurrentFilePath);

                                        continue;
                                    }
                                    if (e != null)
                                    {
                                        bmp.Dispose();
                                        bmp = null;
                                        e = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogError("ProcessImage ex" + ex.ToString(), "ProcessImage");
                                }
                            }

                            if (bmp != null)
                            {
                                bmp.Dispose();
                                bmp = null;
                                e = null;
                            }
                        }

                        // After each pass, a queue longer than 15 loses one more entry from its
                        // front, so a backlog shrinks even while new images keep arriving.
                        if (imageCacheQueue.Count > 15)
                        {
                            imageCacheQueue.TryDequeue(out _);
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ProcessImage ex" + ex.ToString(), "ProcessImage out");
                    }

                    Thread.Sleep(15);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private string getPicName(string barcode)
        {
            string picName = barcode;
            try
            {
                //此处声明为“0.2”是防止没有此属性报异常，如果有重量则此值更新
                string weight = "0.2";
                if (htWayBillWeight.ContainsKey(barcode))
                {
                    weight = htWayBillWeight[barcode].ToString();
                }

                // Ticks since the Unix epoch, in 100 ns units; dividing by 1000 and then dropping
                // the last digit gives milliseconds. For 123456789000 ticks, ts1 is 123456789 and
                // the name gets 12345678.
                long ts = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).Ticks;
                long ts1 = ts / 1000;
                int platid = Convert.ToInt32(RenbeviaParams.Instance.PlatID);
                // A station number above eachLayerPlatNum is reduced once into the layer's range:
                // with 20 stations per layer, PlatID 23 becomes 3.
                if (platid > RenbeviaParams.Instance.eachLayerPlatNum)
                {
                    platid -= RenbeviaParams.Instance.eachLayerPlatNum;
                }

                // The name follows barcode_layer-station_milliseconds_weight, for example
                // ABC_1-3_12345678_0.2 with the default weight. Any exception returns the bare
                // barcode.
                picName = picName + "_" + layer.ToString() + "-" + platid.ToString() + "_" + ts1.ToString().Substring(0, ts1.ToString().Length - 1) + "_" + weight;

            }
            catch (Exception)
            {

            }
            return picName;
        }

        #endregion

        #region 事件处理

        public bool IsNumeric(string value)
        {
            // An optional sign, digits, an optional single dot, then digits. Every part is
            // optional, so an empty string, "+" and "." also match.
            return Regex.IsMatch(value, "^[+-]?\\d*[.]?\\d*$");
        }

        private bool isBarCodeValid(string barCode)
        {
            bool flag = false;
            try
            {
                // Matches the code against the configured jtPattern. A missing or invalid pattern
                // makes IsMatch throw, and the method then returns false.
                flag = Regex.IsMatch(barCode, RenbeviaParams.Instance.jtPattern);
            }
            catch (Exception ex)
            {

            }
            return flag;
        }

        private string AppendString(ref List<string> list)
        {
            try
            {
                // Joins the trimmed entries with underscores: ["a ", " b"] gives "a_b" and an
                // empty list gives "". On an error it shows a message box and returns an empty
                // string.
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
                MessageBox.Show("执行AppendString异常" + ex.ToString());
                return string.Empty;
            }
        }

        private void ProcessPackage()
        {
            try
            {
                // lastTime starts one second in the past, so the 500 ms spacing check below never
                // holds back the first package.
                DateTime lastTime = DateTime.Now.AddSeconds(-1);
                String lastQRCode = "";
                while (this.isRunningDWS)
                {
                    try
                    {
                        // Blocks until the callback adds a package. Only packages with
                        // OutputResult 1 are processed; all others are taken and dropped.
                        PackageInfo info = this.packageItems.Take();
                        if (info.OutputResult == 1)
                        {
                            Logger.LogDebug("OutputResult==1 ", "OutputResult==1");

                            // Key for zero-weight counting: the whole code list joined with
                            // underscores.
                            var strCodeList = string.Join("_", info.CodeList);
                            double dWeight = Convert.ToDouble(info.Weight);
                            // The SDK weight is divided by 1000, so 2500 becomes 2.5.
                            dWeight = dWeight / 1000;
                            Logger.LogDebug("dWeight ", dWeight.ToString());


                            // Near-zero weight: the first two arrivals of the same code list are
                            // skipped, and the third and later ones go on with
                            // PacketInfo.getRandomWeight. For the list A_B the count goes 1
                            // (skip), 2 (skip), 3 (continue). Once the table holds more than 3000
                            // keys it is emptied, which resets every count.
                            if (dWeight <= 0.01)
                            {
                                String strCheckKey = strCodeList;
                                if (!htBarcodeZeroWeight.ContainsKey(strCheckKey))
                                {
                                    htBarcodeZeroWeight[strCheckKey] = 1;
                                }
                                else
                                {
                                    htBarcodeZeroWeight[strCheckKey] = Convert.ToInt32(htBarcodeZeroWeight[strCheckKey].ToString()) + 1;
                                }

                                if (Convert.ToInt32(htBarcodeZeroWeight[strCheckKey].ToString()) < 3)
                                {
                                    continue;
                                }
                                else
                                {
                                    dWeight = Convert.ToDouble(PacketInfo.Instance.getRandomWeight());

                                    if (htBarcodeZeroWeight.Count > 3000)
                                    {
                                        htBarcodeZeroWeight.Clear();
                                    }
                                    Logger.LogDebug("dWeight<0.1", dWeight.ToString());
                                }

                            }
                            // The weight that is sent and displayed includes
                            // RenbeviaParams.Instance.randomWeight as an offset: 2.5 plus 0.5
                            // gives "3". The overweight test below uses the value without the
                            // offset.
                            var strWeight = (dWeight + RenbeviaParams.Instance.randomWeight).ToString();

                            // Above DepOverWeight, and only when weight care is on, the display is
                            // cleared, an error voice plays and the package is not sent.
                            if (dWeight > RenbeviaParams.Instance.DepOverWeight && RenbeviaParams.Instance.IsDepWeightCare)
                            {
                                clearAllInfo();
                                Logger.LogDebug("读取到超重重量 ", info.Weight.ToString());
                                UpdateTextBoxContent(TxtStatus, "超重!");
                                PlayTonghangErrorVoice();
                                continue;
                            }

                            string strBarCode = "";
                            int validCnt = 0;
                            string multiBarCode = "";
                            // Collects codes longer than 10 characters that match jtPattern. The
                            // first becomes strBarCode, and later ones are added only when they
                            // are not already a substring of multiBarCode, so validCnt counts
                            // distinct codes. Codes X and Y give multiBarCode "X,Y" and validCnt
                            // 2.
                            for (int i = 0; i < info.CodeList.Count(); i++)
                            {
                                String code = info.CodeList[i];
                                Logger.LogDebug("barcode is", "barcode is " + code);
                                if (code.Length > 10 && isBarCodeValid(code))
                                {
                                    if (multiBarCode == "")
                                    {
                                        validCnt++;
                                        strBarCode = code;
                                        multiBarCode = multiBarCode + strBarCode + ",";
                                    }
                                    else
                                    {
                                        if (!multiBarCode.Contains(code))
                                        {
                                            validCnt++;
                                            multiBarCode = multiBarCode + code + ",";
                                        }
                                    }
                                }
                            }
                            multiBarCode = multiBarCode.Trim(',');
                            // No valid code, so nothing is sent.
                            if (strBarCode == "")
                            {
                                Logger.LogDebug(" strBarCode is  null", " strBarCode is  null");
                                continue;
                            }

                            // strSendedBarCode holds the previous send, so a barcode equal to it,
                            // or contained in it, is skipped.
                            if  (strSendedBarCode.Contains(strBarCode))
                            {
                                Logger.LogDebug(" strSendedBarCode.Contains " + strBarCode, " strSendedBarCode.Contains " + strBarCode);
                                continue;
                            }

                            // More than one distinct valid barcode means the package cannot be
                            // assigned. The combination is recorded once in htMultiBarcodeCheck,
                            // the error voice plays and nothing is sent.
                            if (validCnt > 1 || multiBarCode.Contains(",")||lastQRCode.Contains(strBarCode))
                            {
                                if (!htMultiBarcodeCheck.ContainsKey(multiBarCode))
                                {
                                    htMultiBarcodeCheck[multiBarCode] = multiBarCode;

                                }
                                PlayTonghangErrorVoice();
                                continue;
                            }

                            // Sends are spaced at least 500 ms apart; a package that arrives
                            // sooner is dropped, not delayed.
                            TimeSpan elapsedTime = DateTime.Now - lastTime;
                            if (elapsedTime.TotalMilliseconds < 500)
                            {
                                Logger.LogDebug("totalMillseconds<500", " totalMillseconds<500");
                                continue;
                            }
                            // lastcode blocks a repeat of the previous send. The send carries the
                            // weight with the randomWeight offset, and then the counter, weight
                            // and barcode boxes are updated through the dispatcher.
                            if (strBarCode != string.Empty && strBarCode.Length >= 10 && strBarCode != lastcode)
                            {
                                lastcode = strBarCode;
                                this.Barcode = strBarCode;
                                sentCount++;
                                strSendedBarCode = Barcode;
                                PacketInfo.Instance.sendBarCode(this.Barcode, strWeight);

                                PacketInfo.Instance.dtLastScan = DateTime.Now;

                                Logger.LogDebug("sendBarCode", this.Barcode);

                                lastTime = DateTime.Now;

                                UpdateTextBoxContent(this.TxtStatics, sentCount.ToString());
                                UpdateTextBoxContent(this.TxtWeight, strWeight);
                                UpdateBarSlot(lastcode);

                                Logger.LogDebug("处理包裹信息[条码重量体积]： {0}", string.Join("_", info.CodeList));




                                // Each barcode queues its original image only once; m_arListImg
                                // remembers every barcode whose image has been queued.
                                if (info.OriImage != null && !m_arListImg.Contains(strBarCode))
                                {
                                    m_arListImg.Add(strBarCode);
                                    this.imageCacheQueue.Enqueue(info.OriImage);
                                }
                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogDebug("ProcessPackage内部循环异常", ex.ToString());
                    }

                    Thread.Sleep(10);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Take throws InvalidOperationException once the collection is marked complete for
                // adding and is empty, which ends this thread here.
                Logger.LogDebug("packageItems.Take异常（关注下即可）", ex.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogDebug("执行ProcessPackage异常", ex.ToString());
            }
        }

        private void CameraDisconnectCallBack(object o, CameraStatusArgs status)
        {
            // The disconnect callback does nothing, so the camera lamp depends only on
            // isCameraStart.
            return;
        }

        private void PackageInfoCallBack(object o, LogisticsCodeEventArgs e)
        {
            try
            {
                // Runs on the SDK's callback thread. It copies the event's fields, including the
                // volume, timing and weight sub-structures, into a new PackageInfo for the
                // consumer thread.
                PackageInfo item = new PackageInfo
                {
                    OutputResult = e.OutputResult,
                    CameraID = e.CameraID,
                    CodeList = e.CodeList,
                    AreaList = e.AreaList,
                    Weight = e.Weight,
                    VolumeInfo = new VolumeInfo
                    {
                        Length = e.VolumeInfo.length,
                        Width = e.VolumeInfo.width,
                        Height = e.VolumeInfo.height,
                        Volume = e.VolumeInfo.volume
                    },
                    OriImage = e.OriginalImage,
                    WayImage = e.WaybillImage,
                    CodeTimeStamp = e.CodeTimeStamp,
                    CodesInfo = e.CodesInfo,
                    BagTimeInfo = new TimeInfo
                    {
                        TimeCallback = e.Bag_TimeInfo.timeCallback,
                        TimeCodeParse = e.Bag_TimeInfo.timeCodeParse,
                        TimeCollect = e.Bag_TimeInfo.timeCollect,
                        TimeDown = e.Bag_TimeInfo.timeDown,
                        TimeFrameGet = e.Bag_TimeInfo.timeFrameGet,
                        TimeFrameSend = e.Bag_TimeInfo.timeFrameSend,
                        TimeUp = e.Bag_TimeInfo.timeUp,
                        TimVol = e.Bag_TimeInfo.timVol,
                        TimWeight = e.Bag_TimeInfo.timWeight
                    },
                    WeightInfo = new WeightData
                    {
                        Flag = e.WeightData.flag,
                        OrigData = e.WeightData.origData,
                        Weight = e.WeightData.weight,
                        WeightTimeStamp = e.WeightData.weightTimeStamp
                    }
                };

                var strCodeList = string.Join("_", e.CodeList);
                int outputResult = e.OutputResult;

                // Packages are queued only while the SDK is running and the collection still
                // accepts items. Both OutputResult branches queue the item, and ProcessPackage
                // later keeps only result 1.
                if (!this.packageItems.IsAddingCompleted && this.isRunningDWS)
                {
                    if (item.OutputResult == 0)
                    {
                        this.packageItems.Add(item);
                    }
                    else
                    {
                        this.packageItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("执行PackageInfoCallBack异常", ex.ToString());
            }
        }

        public string UrlEncode(string str)
        {
            // Writes every UTF-8 byte as % followed by lowercase hex without zero padding: "A"
            // gives %41, but a line feed (byte 10) gives %a. Letters and digits are encoded too.
            StringBuilder builder = new StringBuilder();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append("%" + Convert.ToString(bytes[i], 16));
            }
            return builder.ToString();
        }

        private void OnServerMessage(object sender, EargsMessageReceives e)
        {
            try
            {
                // Parses the message as JSON and routes it on ServiceName: SortResult goes to
                // processSlotMsg and WeightControl goes to processWeightControl, each of which
                // parses the raw string again. Other names and any parse error are ignored.
                String strMessage = e.Message;

                JObject rMsg = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(strMessage);
                String serName = rMsg["ServiceName"].ToString();
                switch (serName)
                {
                    case "SortResult":
                        {
                            processSlotMsg(strMessage);
                            break;
                        }
                    case "WeightControl":
                        {
                            processWeightControl(strMessage);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void processSlotMsg(String msg)
        {
            try
            {
                JObject rMsg = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(msg);
                var jtFactSlot = rMsg["factualSlot"];
                var jtFMsg = rMsg["msg"];
                var jtWeight = rMsg["weight"];
                var jtBarCode = rMsg["barcode"];
                var jtPackCode = rMsg["packageCode"];
                var jtIsNeedVideo = rMsg["isNeedVideo"];
                var jtDes = rMsg["des"];

                // msg and packageCode may be absent and then become empty strings. barcode,
                // factualSlot, weight and des must be present, or ToString on null throws and the
                // exception is logged instead of displayed.
                string strFmsg = "";
                if (jtFMsg != null)
                {
                    strFmsg = jtFMsg.ToString();
                }
                string strFNo = "";
                if (jtPackCode != null)
                {
                    strFNo = jtPackCode.ToString();
                }
                handleStoMsg(jtBarCode.ToString(), jtFactSlot.ToString(), jtWeight.ToString(), strFmsg, jtDes.ToString());

            }
            catch (Exception ex)
            {
                writeLog("processSlotMsg exception " + ex.ToString());
            }
        }


        private void handleSfMsg(string strBarCode, string strSlot, string strWeight, string strMsg, string strModel)
        {
            RenbeviaParams.Instance.isStoDepMode = false;
            UpdateTextBoxContent(TxtBarcode, strBarCode);
            UpdateTextBoxContent(TxtSlot, strSlot);
            UpdateTextBoxContent(TxtWeight, strWeight);
            // sortCount rises for every reply, whether or not it succeeded.
            sortCount++;
            UpdateTextBoxContent(TxtStatics, sortCount.ToString());

            UpdateTextBoxContent(TxtMode, strModel);

            // An empty message, or one containing success, counts as a success. Anything else is
            // shown as the status text and plays the failure voice.
            if (strMsg.Contains("success") || strMsg == "")
            {
                UpdateTextBoxContent(TxtStatus, "成功");
            }
            else
            {
                UpdateTextBoxContent(TxtStatus, strMsg);
                PlayReceiveErrorVoice();
            }
        }

        private void handleBaishiMsg(string strBarCode, string strSlot, string strWeight, string strMsg, string strModel)
        {
            RenbeviaParams.Instance.isStoDepMode = false;
            UpdateTextBoxContent(TxtBarcode, strBarCode);
            UpdateTextBoxContent(TxtSlot, strSlot);
            UpdateTextBoxContent(TxtWeight, strWeight);
            sortCount++;
            UpdateTextBoxContent(TxtStatics, sortCount.ToString());

            // The mode label gets a departure suffix for "dep" and an arrival suffix for "arr"; a
            // model containing both gets both suffixes.
            string strCurModel = "百世-";
            if (strModel.Contains("dep"))
            {
                strCurModel += "出港";
            }
            if (strModel.Contains("arr"))
            {
                strCurModel += "进港";
            }

            UpdateTextBoxContent(TxtMode, strCurModel);

            // An unbind result counts only in departure mode, where it plays the unbind voice. In
            // arrival mode it falls through to the failure branch unless the text also contains
            // success.
            if (strModel.Contains("dep") && strMsg.Contains("unbind"))
            {
                PlayUnbindErrorVoice();
                UpdateTextBoxContent(TxtStatus, "格口未绑定，严重错误");
            }
            else if (strMsg.Contains("success") || strMsg == "")
            {
                UpdateTextBoxContent(TxtStatus, "成功");
            }
            else
            {
                UpdateTextBoxContent(TxtStatus, "失败");
                PlayReceiveErrorVoice();
            }
        }

        private void handleStoMsg(String strBarCode, String strSlot, String strWeight, String fmsg, String strDes)
        {
            try
            {

                // Records the time of this reply, remembers the barcode in m_htBarCodes, and shows
                // the destination, weight, status text and slot, counting every reply in
                // sortCount.
                RenbeviaParams.Instance.dtLastScanTime = DateTime.Now;
                m_htBarCodes[strBarCode] = strBarCode;


                UpdateTextBoxContent(TxtDes, strDes);
                UpdateTextBoxContent(TxtWeight, strWeight);
                UpdateTextBoxContent(TxtStatus, fmsg);

                UpdateTextBoxContent(TxtSlot, strSlot);
                sortCount++;
                UpdateTextBoxContent(TxtStatics, sortCount.ToString());
                // Voices are chosen by substrings of the status text, and the checks are
                // independent, so a text matching several patterns triggers several voices. An
                // unbound result also removes the barcode from m_htBarCodes.
                if (fmsg.Contains("未绑定"))
                {
                    if (m_htBarCodes.ContainsKey(strBarCode))
                    {
                        m_htBarCodes.Remove(strBarCode);
                    }
                    PlayUnbindErrorVoice();
                }
                if (fmsg.Contains("无信息") || fmsg.Contains("无方案"))
                {
                    PlayReceiveErrorVoice();
                }

                if (fmsg.Contains("拦截"))
                {
                    PlayTonghangErrorVoice();
                }
                if (fmsg == "" || fmsg.Contains("成功"))
                {
                    PlayReceiveSuccessVoice();
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void handleStoMsg(string strBarCode, string strSlot, string strWeight, string fmsg, string strModel,string nextStaCode)
        {

            Logger.LogDebug("接收到服务端返回 格口", strSlot);
            RenbeviaParams.Instance.dtLastScanTime = DateTime.Now;
            m_htBarCodes[strBarCode] = strBarCode;

            // The mode label is a prefix plus a departure and/or arrival suffix, depending on
            // "dep" and "arr" in strModel.
            string strCurModel = "申通-";
            if (strModel.Contains("dep"))
            {
                strCurModel += "出港";
            }
            if (strModel.Contains("arr"))
            {
                strCurModel += "进港";
            }

            
            UpdateTextBoxContent(TxtMode, strCurModel);

            UpdateTextBoxContent(TxtWeight, strWeight);

            //处理称重校验
            if (strBarCode == RenbeviaParams.Instance.stoStandWayBill)
            {
                double dWeight = Convert.ToDouble(strWeight);
                if (dWeight > 0)
                {
                    if (AlleRel.Bussiness.PacketInfo.Instance.isDiffWeightOver((float)dWeight))
                    {
                        PlayReceiveErrorVoice();
                        UpdateTextBoxContent(TxtStatus, "校验失败");

                        System.Windows.MessageBox.Show("设备误差较大，请重新标定!");
                    }
                    else
                    {
                        UpdateTextBoxContent(TxtStatus, "校验成功");
                        PlayReceiveSuccessVoice();
                    }
                }
            }
            else if (fmsg.Trim() == "unbind")
            {
                // Unbound chute: the barcode is forgotten, the unbind voice plays and the slot is
                // shown. The log line uses the Barcode property, which holds the last code this
                // station sent.
                if (m_htBarCodes.ContainsKey(strBarCode))
                {
                    m_htBarCodes.Remove(strBarCode);
                }
                PlayUnbindErrorVoice();
                UpdateTextBoxContent(TxtStatus, "格口未绑定，严重错误");
                UpdateTextBoxContent(TxtSlot, strSlot);

                if (Barcode.Length > 10)
                {
                    writeLog("格口 " + strSlot + " 未绑定 条码为 " + Barcode);
                }
            }
            else if (strModel == "sto-arrival")
            {
                // The arrival model clears isStoDepMode. A copy result for an ordinary barcode
                // plays the copy voice and blanks the slot. Any other result shows the barcode
                // and, for ordinary barcodes, success and the slot, then counts the reply and
                // plays the success voice.
                RenbeviaParams.Instance.isStoDepMode = false;
                if (fmsg.Trim() == "copy" && strBarCode != RenbeviaParams.Instance.stoStandWayBill)
                {
                    PlayCopyBarcodeErrorVoice();
                    UpdateTextBoxContent(TxtStatus, "重复面单，请拦截");
                    UpdateTextBoxContent(TxtSlot, "");

                    if (Barcode.Length > 10)
                    {
                        writeLog("格口 " + strSlot + " 重复面单，拦截 条码为 " + Barcode);
                    }
                }
                
                else
                {
                    if (strBarCode != RenbeviaParams.Instance.stoStandWayBill)
                    {
                        UpdateTextBoxContent(TxtStatus, "成功");
                        UpdateTextBoxContent(TxtSlot, strSlot);
                    }

                    UpdateTextBoxContent(TxtBarcode, strBarCode);

                    if (strBarCode == RenbeviaParams.Instance.stoStandWayBill)
                    {
                        double dWeight = Convert.ToDouble(strWeight);
                        if (dWeight > 0)
                        {
                            if (AlleRel.Bussiness.PacketInfo.Instance.isDiffWeightOver((float)dWeight))
                            {
                                UpdateTextBoxContent(TxtStatus, "校验失败");
                                System.Windows.MessageBox.Show("设备误差较大，请重新标定!");
                            }
                            else
                            {
                                UpdateTextBoxContent(TxtStatus, "校验成功");
                            }
                        }
                    }

                    sortCount++;

                    UpdateTextBoxContent(TxtStatics, sortCount.ToString());
                    PlayReceiveSuccessVoice();
                }
            }
            else
            {

                // Any other model is treated as departure and sets isStoDepMode. The copy and
                // unbind results both show the unbound-chute status with the copy voice, lock
                // plays the lock voice and trashSlot the failure voice. Only the final branch
                // counts the reply in sortCount.
                RenbeviaParams.Instance.isStoDepMode = true;
                if (fmsg.Trim() == "copy" && strBarCode != RenbeviaParams.Instance.stoStandWayBill)
                {
                    PlayCopyBarcodeErrorVoice();
                    UpdateTextBoxContent(TxtStatus, "格口未绑定");
                    UpdateTextBoxContent(TxtSlot, strSlot);

                    if (Barcode.Length > 10)
                    {
                        writeLog("格口 " + strSlot + " 格口未绑定 条码为 条码为 " + Barcode);
                    }
                }
                else if (fmsg.Trim() == "unbind" && strBarCode != RenbeviaParams.Instance.stoStandWayBill)
                {
                    PlayCopyBarcodeErrorVoice();
                    UpdateTextBoxContent(TxtStatus, "格口未绑定");
                    UpdateTextBoxContent(TxtSlot, strSlot);

                    if (Barcode.Length > 10)
                    {
                        writeLog("格口 " + strSlot + " 格口未绑定 条码为 " + Barcode);
                    }
                }
                else if (fmsg.Trim() == "lock" && strBarCode != RenbeviaParams.Instance.stoStandWayBill)
                {
                    PlayLockErrorVoice();
                    UpdateTextBoxContent(TxtStatus, "格口锁定，请换件");
                    UpdateTextBoxContent(TxtSlot, strSlot);

                    if (Barcode.Length > 10)
                    {
                        writeLog("格口 " + strSlot + " 格口锁定，请换件 条码为 " + Barcode);
                    }
                }
                else if (fmsg.Trim() == "trashSlot" && strBarCode != RenbeviaParams.Instance.stoStandWayBill)
                {   
                    PlayReceiveErrorVoice();
                    UpdateTextBoxContent(TxtStatus, "异常格口，请人工处理");
                    UpdateTextBoxContent(TxtSlot, strSlot);
                }
                else
                {

                    PlayReceiveSuccessVoice();
                    UpdateTextBoxContent(TxtStatus, "成功");
                    UpdateTextBoxContent(TxtSlot, strSlot);
                    sortCount++;

                    UpdateTextBoxContent(TxtStatics, sortCount.ToString());

                    if (Barcode.Length > 10)
                    {
                        writeLog("格口 " + strSlot + " 请求成功 条码为 " + Barcode);
                    }
                }
            }
        }

        /// <summary>
        /// 分拣模式变更
        /// </summary>
        /// <param name="msg"></param>
        private void processSortModeChange(string msg)
        {
            try
            {
                Logger.LogDebug("processCurMode", msg);
                JObject o = (JObject)JsonConvert.DeserializeObject(msg);
                JToken mode = o["Mode"];
                JToken curType = o["currentType"];
                JToken pattern = o["pattern"];

                // Mode is stored in currentMode and shown upper-cased with currentType, so
                // "arrive" and "x" give ARRIVE-X. A Mode without currentType throws and is logged.
                // pattern, when present, replaces RenbeviaParams.Pattern.
                if (null != mode)
                {
                    RenbeviaParams.Instance.currentMode = mode.ToString();
                    UpdateTextBoxContent(TxtMode, mode.ToString().ToUpper() + "-" + curType.ToString().ToUpper());
                }

                if (null != pattern)
                {
                    RenbeviaParams.Instance.Pattern = pattern.ToString();
                }
            }
            catch (Exception ex)
            {
                writeLog("processSlotMsg exception " + ex.ToString());
            }
        }
        private void processWeightControl(String msg)
        {
            try
            {
                // Stores the integer weight field in RenbeviaParams.IsWeight. A missing or
                // non-integer field throws, and the exception is swallowed.
                JObject rMsg = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(msg);
                var jtWeight = rMsg["weight"];
                int intWeight = Convert.ToInt32(jtWeight.ToString());
                RenbeviaParams.Instance.IsWeight = intWeight;
                Logger.LogDebug("processWeightControl", "【MainWindow】： 收到服务端扫码响应 ."+ rMsg.ToString());

            }
            catch (Exception ex)
            {

            }
        }

        private void processScanResponse(String msg)
        {
            try
            {
                // Only logs the barcode of a scan response.
                JObject rMsg = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(msg);
                var jtBarCode = rMsg["barcode"];



                Logger.LogDebug("processScanResponse", "【MainWindow】： 收到服务端扫码响应 ." + jtBarCode.ToString());

            }
            catch (Exception ex)
            {

            }
        }

        private void PlayCopyBarcodeErrorVoice()
        {
            try
            {
                // Called from worker threads as well as the UI thread. Off the UI thread it
                // re-invokes itself synchronously through the dispatcher, so the player is used
                // only on the UI thread. Each Play*Voice method repeats this pattern.
                if (!this.CheckAccess())
                {
                    this.Dispatcher.Invoke(delBarCodeCopiedVoice);
                    return;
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

        private void HandleUploadImgThread(String strPic)
        {
            // Each picture gets its own thread. The thread is not marked as background, so it can
            // keep the process alive until its upload loop ends.
            Thread thread = new Thread(new ParameterizedThreadStart(HandleUploadImg));
            thread.Start(strPic);
        }

        private void HandleUploadImg(object strpic)
        {
            try
            {
                if (!uploadImg(strpic.ToString()))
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
            // Up to four attempts, each after a 1.5 s pause, so a failing upload takes about 6 s
            // before false is returned. The first success stops the loop.
            int cnt = 0;
            bool flag = false;
            while (!flag && cnt < 4)
            {
                Thread.Sleep(1500);
                flag = FtpUploadProcess.Instance.uploadNoInfoImg(strPicPath);
                cnt++;
            }

            return flag;
        }
        private void PlayUnbindErrorVoice()
        {
            try
            {
                if (!this.CheckAccess())
                {
                    this.Dispatcher.Invoke(delReceiveSortCodeUnbindVoice);
                    return;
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
        private void writeLog(String logMsg)
        {
            // Queues a Debug record with the current time in front and CRLF at the end, using a
            // new FileRecordInfo for each call.
            FileRecordTask.OfferFileRecord(new FileRecordInfo { Key = "Debug", Msg = DateTime.Now.ToString() + " " + logMsg + "\r\n" });
        }

        private string GetWeight(string strWeight)
        {
            // Turns a digit string into decimal text through GetCleanStr and warns when the value
            // exceeds 12, so "12500" becomes "12.500" and shows the warning. A non-numeric result
            // shows the raw input in an error box. The cleaned text is returned in every case.
            string retStr = GetCleanStr(strWeight);
            try
            {
                if (Convert.ToDecimal(retStr) > 12)
                {
                    MessageBox.Show("快件大于12公斤，请确认称数据是否异常");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("称重数据异常 获取的称重数据为 " + strWeight + " 异常信息为 " + ex.ToString());
            }


            return retStr;
        }

        /// <summary>
        /// 服务端状态标识
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ServerTimeTickEventHandler(object sender, EargsTimeTick args)
        {
            // Each tick refreshes both status lamps.
            UpdateStatusLabels();
        }
        private void PBoxShow(System.Windows.Controls.Image pbox, string imageKey)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(delPBoxShow, pbox, imageKey);
                return;
            }

            // Red is the default, so any key other than green shows red. Off the UI thread the
            // method has already re-invoked itself through the dispatcher and returned.
            BitmapImage bitmap = this.bitmapRed;
            switch (imageKey)
            {
                case "green":
                    bitmap = this.bitmapGreen;
                    break;
                case "red":
                    bitmap = this.bitmapRed;
                    break;
            }
            pbox.Source = bitmap;
        }

        private void PlayReceiveSuccessVoice()
        {
            try
            {
                if (!this.CheckAccess())
                {
                    this.Dispatcher.Invoke(delReceiveSortCodeSuccessVoice);
                    return;
                }
                else
                {
                    soundPlayerSuccess.Play();
                    Logger.LogError("PlayReceiveSuccessVoice", "play");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PlayReceiveScannedVoice", "Catch an exception:" + ex.Message);
            }
        }
        private void PlayReceiveErrorVoice()
        {
            try
            {
                if (!this.CheckAccess())
                {
                    this.Dispatcher.Invoke(delReceiveSortCodeFailedVoice);
                    return;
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

        private void PlayLockErrorVoice()
        {
            try
            {
                if (!this.CheckAccess())
                {
                    this.Dispatcher.Invoke(delReceiveSortCodeLockVoice);
                    return;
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
        /// Plays the voice for every rejection in ProcessPackage, both overweight packages and
        /// packages with multiple barcodes.
        /// </summary>
        private void PlayTonghangErrorVoice()
        {
            try
            {
                if (!this.CheckAccess())
                {
                    this.Dispatcher.Invoke(delReceiveSortCodeTongHangVoice);
                    return;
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


        /// <summary>
        /// 更新服务端状态
        /// </summary>
        private void UpdateStatusLabels()
        {
            // The camera lamp follows isCameraStart, which becomes true only after a successful
            // start. The server lamp follows the live socket state on each tick.
            if (this.isCameraStart)
            {
                this.PBoxShow(this.CameraStatus, "green");
            }
            else
            {
                this.PBoxShow(this.CameraStatus, "red");
            }

            if (MessageProClient.Instance.IsSocketConnect())
                this.PBoxShow(this.ServerStatus, "green");
            else
                this.PBoxShow(this.ServerStatus, "red");


        }

        private void UpdateImageContent(System.Windows.Controls.Image img, string path)
        {
            // Returns at once for a null control; otherwise it loads the file on the UI thread
            // through SetImageContent.
            if (img == null)
                return;
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(this.delUpdateImageContent, img, path);
                return;
            }

            this.SetImageContent(img, path);
        }

        private void UpdateButtonContent(System.Windows.Controls.Button btn, string value)
        {
            if (btn == null)
                return;
            // Same dispatcher pattern as the other helpers, for button captions.
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(this.delUpdateButtonContent, btn, value);
                return;
            }
            btn.Content = value;
        }

        private void UpdateTextBoxContent(System.Windows.Controls.TextBox txb, string value)
        {
            if (txb == null)
                return;
            // Dispatcher.Invoke is synchronous, so a worker thread waits here until the text has
            // been set.
            if (!this.CheckAccess())
            {
                Dispatcher.Invoke(this.delUpdateTextBoxContent, txb, value);
                return;
            }


            // Weight text is also stored in the Weight property, and the method returns early,
            // skipping the slot handling.
            if (txb.Name.Equals("TxtWeight"))
            {
                this.Weight = value;
                txb.Text = value;
                return;
            }

            txb.Text = value;
            // An empty slot box takes keyboard focus.
            if (txb.Name.Equals("TxtSlot"))
            {
                if (value.Trim() == "")
                    txb.Focus();
            }


        }

        private void recordDebugInfo(String strInfo)
        {
            // Logs only on the station whose PlatID is "18"; on other stations the call does
            // nothing. The hh format gives a 12-hour clock.
            if (RenbeviaParams.Instance.PlatID == "18")
            {
                FileRecordTask.OfferFileRecord(new FileRecordInfo { Key = "Debug", Msg = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff") + " " + strInfo });
            }
        }

        #endregion

        private string GetCleanStr(string strWeight)
        {

            // Inserts a decimal point three digits from the right: "5" becomes "0.005", "25"
            // becomes "0.025", "250" becomes "0.250", "1250" becomes "1.250" and "12500" becomes
            // "12.500". Empty strings and strings of six or more characters are returned
            // unchanged.
            string retStr = strWeight;
            if (retStr.Length == 1)
            {
                retStr = "0.00" + retStr;
            }
            else if (retStr.Length == 2)
            {
                retStr = "0.0" + retStr;
            }
            else if (retStr.Length == 3)
            {
                retStr = "0." + retStr;
            }
            else if (retStr.Length == 4)
            {
                retStr = retStr.Insert(1, ".");
            }
            else if (retStr.Length == 5)
            {
                retStr = retStr.Insert(2, ".");
            }
            return retStr;
        }

        public static BitmapImage GetBitmapImage(String path)
        {
            BitmapImage bitImg = null;
            try
            {
                // Reads the whole file into memory and loads it with OnLoad, so the file is not
                // kept open, and Freeze makes the image usable from any thread. Errors are logged.
                bitImg = new BitmapImage();
                bitImg.BeginInit();
                bitImg.CacheOption = BitmapCacheOption.OnLoad;
                bitImg.StreamSource = new MemoryStream(File.ReadAllBytes(path));
                bitImg.EndInit();
                bitImg.Freeze();
            }
            catch (System.Exception ex)
            {
                Logger.LogError("GetBitmapImage", "【LoadImage】：Catch an exception:" + ex.Message);
            }

            return bitImg;
        }

        public void SetImageContent(System.Windows.Controls.Image img, string path)
        {
			try
            {
                this.CurrentFilePath = path;
                // Waits up to 4 × 50 ms, that is 200 ms, for the file to appear and then loads it
                // anyway. On the UI thread this pause blocks the window.
                int readTimeoutMax = 4;
                {
                    int curReadTimeout = 0;

                    while (!File.Exists(path))
                    {
                        if (curReadTimeout >= readTimeoutMax)
                        {
                            break;
                        }
                        Thread.Sleep(50);
                        curReadTimeout++;
                    }
                }

                        BitmapImage bitImg = GetBitmapImage(path);


                // The image is wrapped in a TransformedBitmap with a 0° rotation because
                // ImageRotate, ImageAmplify and ImageShrink act only when the shown source is a
                // TransformedBitmap.
                System.Windows.Media.Imaging.TransformedBitmap tb = new System.Windows.Media.Imaging.TransformedBitmap();
                tb.BeginInit();
                tb.Source = bitImg;
                System.Windows.Media.RotateTransform rt = new System.Windows.Media.RotateTransform(0);
                tb.Transform = rt;
                tb.EndInit();

                img.Source = tb;
            }
            catch (System.Exception ex)
            {
                Logger.LogError("SetImageContent", "【LoadImage】：Catch an exception:" + ex.Message);

            }
        }

        public void ScrollPageUpImage()
        {
            try
            {
                // Page-sized scroll of the image viewer; errors are logged and ignored.
                this.ScrollImageContent.PageUp();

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
                this.ScrollImageContent.PageDown();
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
                this.ScrollImageContent.PageLeft();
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
                this.ScrollImageContent.PageRight();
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
                // Two line steps per call, so each key press moves the image twice as far as a
                // single line.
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
                this.ScrollImageContent.LineRight();
                this.ScrollImageContent.LineRight();
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
            }
        }

        public void ImageRotate(int angle)
        {
            try
            {
                var oldtb = this.ImageContent.Source as TransformedBitmap;
                if (oldtb == null)
                {
                    return;
                }

                // Each rotation wraps the current TransformedBitmap in a new one, so turns add up:
                // four 90° commands give 360°.
                TransformedBitmap tb = new TransformedBitmap();
                tb.BeginInit();
                tb.Source = oldtb;
                RotateTransform rt = new RotateTransform(angle);
                tb.Transform = rt;
                tb.EndInit();

                oldtb.Source = null;
                // A full garbage collection is forced after each rotation.
                GC.Collect();
                this.ImageContent.Source = tb;

            }
            catch (System.Exception ex)
            {
                Logger.LogError("ImageRotate", "Catch an exception" + ex.Message);
            }
        }

        public void ImageAmplify()
        {
            try
            {
                var oldtb = this.ImageContent.Source as TransformedBitmap;
                if (oldtb == null)
                {
                    return;
                }

                TransformedBitmap tb = new TransformedBitmap();
                tb.BeginInit();
                tb.Source = oldtb;
                // Scales by 1.2 on top of the current view. ImageShrink uses 0.8, so one of each
                // leaves 0.96 of the size, not the original.
                ScaleTransform rt = new ScaleTransform();
                rt.ScaleX = 1.2;
                rt.ScaleY = 1.2;
                tb.Transform = rt;
                tb.EndInit();

                oldtb.Source = null;
                this.ImageContent.Source = tb;

            }
            catch (System.Exception ex)
            {
                Logger.LogError("ImageRotate", "Catch an exception" + ex.Message);
            }
        }

        public void ImageShrink()
        {
            try
            {
                var oldtb = this.ImageContent.Source as TransformedBitmap;
                if (oldtb == null)
                {
                    return;
                }

                TransformedBitmap tb = new TransformedBitmap();
                tb.BeginInit();
                tb.Source = oldtb;
                ScaleTransform rt = new ScaleTransform();
                rt.ScaleX = 0.8;
                rt.ScaleY = 0.8;
                tb.Transform = rt;
                tb.EndInit();

                oldtb.Source = null;
                this.ImageContent.Source = tb;

            }
            catch (System.Exception ex)
            {
                Logger.LogError("ImageRotate", "Catch an exception" + ex.Message);
            }
        }

        private void CommandBinding_Next_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads CurrentFilePath, which builds a fresh TransformedBitmap and so drops any
            // rotation or zoom.
            SetImageContent(ImageContent, this.CurrentFilePath);
        }

        private void CommandBinding_Rotate_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImageRotate(90);

        }

        private void CommandBinding_Amplify_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ImageAmplify();
        }

        private void CommandBinding_Shrink_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ImageShrink();
        }




        private void CommandBinding_PageUp_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The page commands call the two-line scroll methods, not the Page methods.
            ScrollUpImage();
        }

        private void CommandBinding_PageDown_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ScrollDownImage();
        }

        private void CommandBinding_PageLeft_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ScrollLeftImage();
        }

        private void CommandBinding_PageRight_Image_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ScrollRightImage();
        }

        private void BtnRestartCamera_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kills every process named LabDHMV, then starts the program at CameraPath.
                KillProcess("LabDHMV");
                Process.Start(RenbeviaParams.Instance.CameraPath.ToString());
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
                // Matches ProcessName exactly, without the extension; the first Kill that throws
                // ends the loop.
                Process[] myproc = Process.GetProcesses();
                foreach (var item in myproc)
                {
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

        private bool IsRightBarCode(string barCode)
        {
            // Returns false only when the text contains "noread"; any other text counts as a
            // barcode.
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

                // Accepts exactly 12 characters whose first three appear in
                // PacketInfo.ArListBarRule; an exception also gives false.
                if (barCode.Length != 12)
                {
                    return false;
                }
                String strbarcodeHead = barCode.Substring(0, 3);
                if (!PacketInfo.Instance.ArListBarRule.Contains(strbarcodeHead))
                {
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private bool CheckBarCodeSTO(string barCode)
        {
            bool retFlag = false;
            try
            {
                if (barCode.Length < 12 || barCode.Length > 13)
                {
                    return false;
                }
                // For 12 characters the result is true for any listed prefix, or for a leading 4
                // not followed by another 4, so 45... passes and 44... fails. Any other
                // 12-character code returns false.
                if (barCode.Length == 12)
                {
                    if (barCode.StartsWith("268") || barCode.StartsWith("368") || barCode.StartsWith("468") || barCode.StartsWith("568") || barCode.StartsWith("668") || barCode.StartsWith("768") || barCode.StartsWith("868") || barCode.StartsWith("968") || barCode.StartsWith("588") || barCode.StartsWith("688") || barCode.StartsWith("888") || barCode.StartsWith("11") || barCode.StartsWith("22") || barCode.StartsWith("900"))
                    {
                        return true;
                    }
                    else if (barCode.StartsWith("4"))
                    {
                        if (barCode.Substring(1, 1) == "4")
                        {
                            return false;
                        }
                        return true;
                    }
                }
                // 13 characters must start with a doubled digit from 33 to 99. Codes starting 668
                // or 888 return false, and the rest pass only when the nine characters after the
                // first three produce the thirteenth as the check digit.
                if (barCode.Length == 13)
                {
                    if (!barCode.StartsWith("33") && !barCode.StartsWith("44") && !barCode.StartsWith("55") && !barCode.StartsWith("66") && !barCode.StartsWith("77") && !barCode.StartsWith("88") && !barCode.StartsWith("99"))
                    {
                        return false;
                    }

                    if (!barCode.StartsWith("668") && !barCode.StartsWith("888"))
                    {
                        string strTen = barCode.Substring(3, 9);
                        string strFlagBit = barCode.Substring(12);
                        return CheckNumberSTO(strTen, strFlagBit);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("CheckBarCodeSTO", "CheckBarCodeSTO :" + barCode + " 异常信息为 " + ex.ToString());
            }

            return retFlag;
        }

        private bool CheckNumberSTO(string strPreTen, string flagBit)
        {
            int checkNumber = 0;
            try
            {
                char[] charPreTen = strPreTen.ToCharArray();
                // Weights 7, 9, 5, 3, 2, 4, 6, 8, 9 are applied to the nine digits and the sum is
                // taken mod 11. Remainder 0 gives 5, 1 gives 0, and any other remainder gives 11
                // minus it. Digits 123456789 sum to 273, remainder 9, check digit 2, so the flag
                // "2" passes. A non-digit or a short input throws and yields false.
                int sum = Convert.ToInt32(charPreTen[0].ToString()) * 7 + Convert.ToInt32(charPreTen[1].ToString()) * 9 + Convert.ToInt32(charPreTen[2].ToString()) * 5 + Convert.ToInt32(charPreTen[3].ToString()) * 3 + Convert.ToInt32(charPreTen[4].ToString()) * 2 + Convert.ToInt32(charPreTen[5].ToString()) * 4 + Convert.ToInt32(charPreTen[6].ToString()) * 6 + Convert.ToInt32(charPreTen[7].ToString()) * 8 + Convert.ToInt32(charPreTen[8].ToString()) * 9;
                int remainder = sum % 11;
                checkNumber = remainder;
                if (remainder == 0)
                {
                    checkNumber = 5;
                }
                else if (remainder == 1)
                {
                    checkNumber = 0;
                }
                else
                {
                    checkNumber = 11 - remainder;
                }
                if (checkNumber.ToString() == flagBit)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError("CheckNumberSTO", "CheckNumberSTO :" + strPreTen + " 异常信息为 " + ex.ToString());
            }
            return false;
        }


        private void recordData(string strBarcode, string strWeight, String strNextStaCode)
        {
            // Barcodes shorter than 10 characters are not recorded.
            if (strBarcode.Length < 10)
            {
                return;
            }
            // An existing barcode only gets its weight updated. A new one is inserted with a fresh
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
                BeanPacketInfo packInfo = new BeanPacketInfo();
                packInfo.barcode = strBarcode;
                packInfo.weight = strWeight;
                packInfo.picPath = "";
                packInfo.guid = strGuid;
                packInfo.nextStaCode = strNextStaCode;
                // An insert that reports fewer than one row is kept in m_arListInsertFailData.
                // From the 11th such failure on, IsDbConnect is cleared and each further failure
                // shows a blocking message.
                if (TransactionDatabase.Instance.RecordPacketInfo(packInfo) < 1)
                {
                    RenbeviaParams.Instance.m_arListInsertFailData.Add(packInfo);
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

        #region StopApp


        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Clearing isRunningDWS lets ProcessImage end on its next pass. ProcessPackage may
                // be blocked in Take, so it is aborted and waited for.
                this.isRunningDWS = false;
                if (this.processPackageThread != null)
                {
                    this.processPackageThread.Abort();

                    while (this.processPackageThread.IsAlive)
                    {
                        Thread.Sleep(100);
                    }
                }

                PicUploadThread.Instance.shutdownThread();

                // The SDK is detached and stopped after the threads. If StopApp fails, the method
                // returns here and skips the process kill below.
                this.dwsManager.DetachCameraDisconnectCB();
                this.dwsManager.CodeHandle -= this.PackageInfoCallBack;
                this.dwsManager.CameraDisconnectEventHandler -= this.CameraDisconnectCallBack;

                if (!this.dwsManager.StopApp())
                {
                    Logger.LogError("close 失败", "执行Stop失败. 请参考日志文件 /Log/Default/log");
                    return;
                }

            }
            catch (Exception ex)
            {

            }

            try
            {
                // Kills every process named AlleRel, including this one. That also ends the
                // background threads and any upload thread still running.
                var pName = System.Diagnostics.Process.GetProcessesByName("AlleRel");
                foreach (var item in pName)
                {
                    item.Kill();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void loginOut()
        {
            // Builds the logout JSON by string concatenation from the employee and device
            // identifiers, with the device code formed as deviceCode-layer-PlatID. After posting,
            // hasLoginOut is set whatever the result, and the result text is logged.
            string content = "{ \"employeeCode\":\"" + RenbeviaParams.Instance.LoginEmpCode.Trim() + "\", \"employeeId\":\"" + RenbeviaParams.Instance.LoginID + "\", \"deviceType\":\"GJT\", \"deviceCode\":\"" + RenbeviaParams.Instance.deviceCode + "-" + RenbeviaParams.Instance.layer + "-" + RenbeviaParams.Instance.PlatID + "\", \"deviceName\":\"" + RenbeviaParams.Instance.deviceCode + "\"}";

            string rec = postDataLink(content);
            RenbeviaParams.Instance.hasLoginOut = true;
            //记录
            PacketInfo.Instance.WriteLog("Debug", "login out:" + rec);
        }

        public string postDataLink(string content)
        {
            try
            {
                // The digest is Md5AndBase64.encode applied to the content followed by the secret
                // key. It is sent with the content and the app identifiers as form parameters.
                string strSecretKey = RenbeviaParams.Instance.secretKey.Trim();
                string strMd5 = content + strSecretKey;
                string from_appkey = RenbeviaParams.Instance.fromAppkey.Trim();
                string from_code = RenbeviaParams.Instance.fromAppcode.Trim();
                string to_appkey = RenbeviaParams.Instance.toAppKey.Trim();
                string to_appcode = RenbeviaParams.Instance.toAppCode.Trim();

                //计算数字签名
                string data_digest = Md5AndBase64.encode(strMd5);

                var client = new RestClient(RenbeviaParams.Instance.linkLoginUrl);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("content", content);
                request.AddParameter("data_digest", data_digest);
                request.AddParameter("api_name", "WIRESSAPP_UNIFY_LOGINOUT_V2");

                string debugString = "api_name:" + "WIRESSAPP_UNIFY_LOGINOUT_V2" + "\r\n from_appkey:" + from_appkey +
            " from_code:" + from_code + " to_appkey:" + to_appkey + " to_appcode:" + to_appcode +
            " cloudScanUrl:" + RenbeviaParams.Instance.linkLoginUrl + " conetn:" + content;
                //记录
                PacketInfo.Instance.WriteLog("Debug", debugString);
                request.AddParameter("from_appkey", from_appkey);
                request.AddParameter("from_code", from_code);
                request.AddParameter("to_appkey", to_appkey);
                request.AddParameter("to_code", to_appcode);
                // The call is synchronous, so closing or logging out waits for the server's
                // answer.
                IRestResponse response = client.Execute(request);
                PacketInfo.Instance.WriteLog("Debug", "response:" + response.Content);


                string result = "";
                // A success value of true gives the success text. false gives errorMsg, or a
                // failure text if errorMsg is absent. An empty or unparsable body makes the parse
                // or the indexer throw, and the method returns "ex:" with details. A connection
                // error message overrides the result.
                JObject o = (JObject)JsonConvert.DeserializeObject(response.Content);
                JToken errorMsg = o["errorMsg"];
                JToken success = o["success"];
                if (null != success)
                {
                    if (success.ToString().ToLower() == "true")
                    {
                        result = "成功";
                    }
                    else
                    {
                        result = "失败";
                        if (null != errorMsg)
                        {
                            result = errorMsg.ToString();
                        }
                    }
                }

                if (null != response.ErrorMessage)
                {
                    if (response.ErrorMessage.Contains("无法连接到远程服务器"))
                    {
                        result = "无法连接到远程服务器";
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                return "ex:" + ex.ToString();
            }
        }

        #endregion

        private void clearAllInfo()
        {
            // Blanks the barcode, weight, status and slot; ProcessPackage calls it when it rejects
            // an overweight package.
            UpdateBarSlot("");
            UpdateTextBoxContent(TxtWeight, "");
            UpdateTextBoxContent(TxtStatus, "");
            UpdateTextBoxContent(TxtSlot, "");
        }

        private String getRightFormatWeight(String strWeight)
        {
            // Returns its input unchanged.
            return strWeight;
        }

        /// <summary>
        /// 生成特定文件后缀的空文件
        /// </summary>
        /// <param name="strFileName"></param>
        private void createTxtFile(string strFileName)
        {
            try
            {
                // Creates an empty .txt file beside the .jpg name; OpenOrCreate leaves the content
                // of an existing file in place. A name without .jpg is opened as given.
                FileStream fs1 = new FileStream(strFileName.Replace(".jpg", ".txt"), FileMode.OpenOrCreate);
                StreamWriter sw = new StreamWriter(fs1);
                sw.Close();
                fs1.Close();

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
                // Shows the barcode in TxtBarcode; errors are ignored.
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
                // Only the Debug and Error levels are queued; other levels are dropped. Both reuse
                // the single recordInfo object, so FileRecordTask receives the same instance on
                // every call, with its Key and Msg overwritten.
                logMsg = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff") + " " + logMsg;
                if (logLevel == "Debug")
                {
                    this.recordInfo.Key = "Debug";
                    this.recordInfo.Msg = logMsg;
                    FileRecordTask.OfferFileRecord(this.recordInfo);
                }
                else if (logLevel == "Error")
                {
                    this.recordInfo.Key = "Error";
                    this.recordInfo.Msg = logMsg;
                    FileRecordTask.OfferFileRecord(this.recordInfo);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private SortInfo getSortInfo(string barcode, string weight)
        {
            SortInfo sortInfo = new SortInfo();
            sortInfo.barcodeList = barcode;
            sortInfo.weight = weight;
            // plcID is a 17-digit timestamp accurate to the millisecond.
            sortInfo.plcID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            return sortInfo;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                // Manual entry: a barcode shorter than 10 characters returns at once and stays in
                // the box. Otherwise it is sent with the weight text, and the box is cleared
                // afterwards, even after an exception.
                this.Barcode = this.TxtBarcode.Text;
                if (this.Barcode.Length < 10)
                {
                    return;
                }
                SortInfo sortInfo = getSortInfo(TxtBarcode.Text, TxtWeight.Text);
                PacketInfo.Instance.sendBarCode(sortInfo.barcodeList, sortInfo.weight);
            }
            catch (Exception ex)
            {

            }
            TxtBarcode.Text = "";
        }


        /// <summary>
        /// Per-package copy of the SDK event, consumed by ProcessPackage; this class reads only
        /// OutputResult, CodeList, Weight and OriImage from it.
        /// </summary>
        public class PackageInfo
        {
            public int OutputResult { get; set; }

            public RawImage OriImage { get; set; }

            public RawImage WayImage { get; set; }

            public List<string> CodeList { get; set; }

            public List<System.Drawing.Point[]> AreaList { get; set; }

            public String CameraID { get; set; }

            public Int64 CodeTimeStamp { get; set; }

            /// <summary>
            /// Raw scale value; ProcessPackage divides it by 1000.
            /// </summary>
            public Int32 Weight { get; set; }

            public VolumeInfo VolumeInfo { get; set; }

            public SingleCodeInfo[] CodesInfo { get; set; }

            public TimeInfo BagTimeInfo { get; set; }

            public WeightData WeightInfo { get; set; }

            public Dictionary<string, object> ExtraDict { get; set; }
        }

        public struct WeightData
        {
            public int Weight { get; set; }
            public byte[] OrigData { get; set; }
            public Int64 WeightTimeStamp { get; set; }
            public bool Flag { get; set; }
        }

        public struct TimeInfo
        {
            public Int64 TimeUp { get; set; }
            public Int64 TimeDown { get; set; }
            public Int64 TimeCodeParse { get; set; }
            public Int64 TimeFrameSend { get; set; }
            public Int64 TimeFrameGet { get; set; }
            public Int64 TimeCollect { get; set; }
            public Int64 TimWeight { get; set; }
            public Int64 TimVol { get; set; }
            public Int64 TimeCallback { get; set; }
        }

        public struct VolumeInfo
        {
            public double Length { get; set; }

            public double Width { get; set; }

            public double Height { get; set; }

            public double Volume { get; set; }
        }



        public class RawImage
        {
            public RawImage(int width, int height, int type, int datasize, IntPtr data, uint imageIndex)
            {
                this.Width = width;
                this.Height = height;
                this.Type = type;
                this.DataSize = datasize;
                this.ImageData = data;
                this.ImageIndex = imageIndex;
            }

            public int Width { get; set; }

            public int Height { get; set; }

            public int Type { get; set; }

            public int DataSize { get; set; }

            public IntPtr ImageData { get; set; }

            public uint ImageIndex { get; set; }

            /// <summary>
            /// Converts an SDK image by cloning it, then taking the clone's size, type and buffer
            /// pointer together with the original's index.
            /// </summary>
            public static implicit operator RawImage(LogisticsAPIStruct.VslbImage image)
            {
                var vslbImage = image.Clone();
                return new RawImage(vslbImage.width, vslbImage.height, vslbImage.type, vslbImage.dataSize, vslbImage.ImageData,
                                                      image.img_idx);
            }
            /// <summary>
            /// The finalizer frees ImageData with Marshal.FreeHGlobal. This object therefore owns
            /// the buffer: the pointer must come from an HGlobal allocation, and nothing else may
            /// free it.
            /// </summary>
            ~RawImage()
            {
                if (this.ImageData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.ImageData);
                }
            }
        }

        public static System.Drawing.Image CreateImage(RawImage imageInfo)
        {
            // Returns null for a missing buffer, for a non-positive size or dimension, for an
            // unknown image type, and when decoding throws.
            if (imageInfo.ImageData == IntPtr.Zero || imageInfo.DataSize <= 0 || imageInfo.Height <= 0 || imageInfo.Width <= 0)
            {
                return null;
            }

            var type = (LogisticsAPIStruct.EImageType)imageInfo.Type;
            try
            {
                switch (type)
                {
                    case LogisticsAPIStruct.EImageType.IMAGE_TYPE_YUV420P: //8位灰度图
                    case LogisticsAPIStruct.EImageType.IMAGE_TYPE_BGR888_CUS_FOR_TEST: //24位彩色图
                        // YUV420P is treated as 8-bit grey with one byte per pixel; the BGR test
                        // type uses three bytes per pixel.
                        int byteCount = type == LogisticsAPIStruct.EImageType.IMAGE_TYPE_BGR888_CUS_FOR_TEST ? 3 : 1;
                        var pf = (byteCount == 3 ? System.Drawing.Imaging.PixelFormat.Format24bppRgb : System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                        System.Drawing.Bitmap pic = new System.Drawing.Bitmap(imageInfo.Width, imageInfo.Height, pf);
                        if (byteCount == 1)
                        {
                            // An 8-bit indexed bitmap needs a palette. Entry x is grey level x, so
                            // each byte value maps directly to brightness.
                            ColorPalette pal = pic.Palette;
                            for (int x = 0; x < 256; x++)
                            {
                                pal.Entries[x] = System.Drawing.Color.FromArgb(x, x, x);
                            }
                            pic.Palette = pal;
                        }

                        BitmapData bmpData = pic.LockBits(new System.Drawing.Rectangle(0, 0, imageInfo.Width, imageInfo.Height), ImageLockMode.ReadWrite, pf);
                        if (imageInfo.Width % 4 != 0) // 图片扫描线可能存在对齐情况, %4==0即四字节对齐
                        {
                            // GDI+ rows are padded to a multiple of four bytes, so a width of 1022
                            // grey pixels gives a stride of 1024. Each row is therefore copied
                            // separately into its padded place, while aligned widths are copied in
                            // one block.
                            for (int i = 0; i < imageInfo.Height; ++i)
                            {
                                LogisticsAPI.CopyMemory(bmpData.Scan0 + bmpData.Stride * i, imageInfo.ImageData + imageInfo.Width * i, (imageInfo.Width) * byteCount);
                            }
                        }
                        else
                        {
                            LogisticsAPI.CopyMemory(bmpData.Scan0, imageInfo.ImageData, imageInfo.DataSize);
                        }

                        pic.UnlockBits(bmpData);

                        return pic;
                    case LogisticsAPIStruct.EImageType.IMAGE_TYPE_JPEG:
                        {
                            // JPEG data is copied into a managed array and decoded from a
                            // MemoryStream.
                            byte[] imageBytes = new byte[imageInfo.DataSize];
                            Marshal.Copy(imageInfo.ImageData, imageBytes, 0, imageInfo.DataSize);
                            return System.Drawing.Image.FromStream(new MemoryStream(imageBytes));
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        private Bitmap ResizeBitmap(ref Bitmap bmp)
        {
            try
            {
                double ratio = 0.5;
                int newWidth = 0;
                int newHeight = 0;

                if (Math.Round((double)bmp.Width / bmp.Height, 2) > ratio)
                {
                    newHeight = bmp.Height;
                    newWidth = (int)(newHeight * ratio);
                }
                else
                {
                    newWidth = bmp.Width;
                    newHeight = (int)Math.Round(newWidth / ratio, 0);
                }
                // Whatever the source size, the result is 1024 by 682 pixels, with the whole
                // source stretched onto it. On any error the method returns null.
                newWidth = 1024;
                newHeight = 682;

                Bitmap newBmp = new Bitmap(newWidth, newHeight);
                using (Graphics g = Graphics.FromImage(newBmp))
                {
                    g.DrawImage(bmp, new Rectangle(0, 0, newWidth, newHeight), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                }
                return newBmp;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private void BtnUploadItems_Click(object sender, RoutedEventArgs e)
        {
            // Sets the two FtpUploadProcess flags, then starts FileUpload on the UI thread.
            FtpUploadProcess.Instance.UploadQueryFromButtonClick = true;
            FtpUploadProcess.Instance.uploading = false;
            FtpUploadProcess.Instance.FileUpload();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private bool ImpIsNum(String srcStr)
        {
            // True only for a non-empty run of digits.
            Regex regNum = new Regex("^\\d+$");
            bool isOk = regNum.IsMatch(srcStr); //srcStr为验证字符串

            if (isOk)
                return true;

            return false;
        }

        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the barcode box sends the barcode as the button would.
            if (e.Key == Key.Return)
            {
                this.button_Click(this, null);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing logs out once, unless SessionEnding has already done so.
            if (!RenbeviaParams.Instance.hasLoginOut)
            {
                loginOut();
            }
        }
    }
}
