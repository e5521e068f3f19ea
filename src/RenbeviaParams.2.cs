/*
 * Process-wide singleton that holds configuration values and shared runtime state. Constants and
 * public fields carry defaults, and ReadConfiguration, called during bootstrap, overwrites a
 * subset of them from configuration keys through ConfigHelper. Other members, such as the login
 * and session properties, are not set here; they keep their defaults until they are assigned
 * elsewhere.
 */
using AlleRel.Common;
using AlleRel.Common.Log;
using System;
using System.Collections;
using System.Text;

namespace AlleRel
{
    public class RenbeviaParams
    {
        #region     Field
        private static RenbeviaParams instance;
        /// <summary>
        /// These strings match the text that bool.ToString produces for false and true.
        /// </summary>
        public static string FALSE_DEFINE = "False";
        public static string TRUE_DEFINE = "True";
        public const int MAXLINES = 100;

        /// <summary>
        /// The value is in milliseconds: 20000 ms is the 20 seconds named in the comment.
        /// </summary>
        public const double SYSTEM_TIMER_ELAPSED_INTERVAL = 20000;  //系统定时器，每20s检测一次
        public const int SCAN_RECEIVE = 1;
        public const int SCAN_ARRIVE = 0;
        /// <summary>
        /// Holds the byte form of scaleCommand and stays null until ReadConfiguration encodes it.
        /// </summary>
        private byte[] scaleCommandContent;
        #endregion

        public static RenbeviaParams Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RenbeviaParams();
                }

                return instance;
            }
        }

        #region  Property
        /// <summary>
        /// ReadConfiguration turns this text into ScaleCommandContent. Changing the text later does
        /// not update those bytes until ReadConfiguration runs again.
        /// </summary>
        public string scaleCommand = "E";//查询仪表的地磅代码
        #endregion

        #region   定义类字段
        public bool IsDbConnect = false;                                      // 是否连接到数据库
        public ArrayList m_arListInsertFailData = new ArrayList();            // 插入失败的数据
        /// <summary>
        /// The default of 10000 holds only until ReadConfiguration loads the TimeTick key.
        /// </summary>
        public int timeTickInterval = 10000;                                    // 载入配置文件中的数据传送时间间隔
        public DateTime dtLastScanTime = DateTime.Now;                        // 用于表示上次扫描的时间 
        public string strPicDir = "";
        public double DepOverWeight = 10;
        public double ArrivalOverWeight = 10;
        public bool IsDepWeightCare = false;
        public bool IsArrivalWeightCare = false;
        public bool AdjustWeight = false;
        public bool isStoDepMode = false;
        public string currentMode = "";
        public bool isLoginedIn = false;
        /// <summary>
        /// The default "D" is replaced by the DiskName key when the configuration is read.
        /// </summary>
        public string diskName = "D";
        #endregion
        
          public int LogLevel { get; set; }
        public MainWindow AppMainWindow { get; set; }

        public string CameraPath { get; set; }
        public string SuccessVoiceFileName { get; set; }
        public string FailedVoiceFileName { get; set; }
        public string TonghangVoiceFileName { get; set; }
        public string LockVoiceFileName { get; set; }
        public string CopyVoiceFileName { get; set; }
        public string UnbindVoiceFileName { get; set; }
        
        public string PicBasePath { get; set; }
        public string IsShowLogin { get; set; }
        public string IsShowPic { get; set; }
        public string UserType { get; set; }
        public int SubmitTime { get; set; }


       

        public string SessionID { get; set; }
        public string LoginEmpCode { get; set; }
        public string LoginPwd { get; set; }
       
        public string FtpPath { get; set; }
        public string FtpUser { get; set; }
        public string FtpPwd { get; set; }
        public string BarCodeRule { get; set; }
       
        public string ScanType { get; set; }
        public string IsTest { get; set; }
        public int ClientProgramRole { get; set; }
        public string BarCodeFilePath { get; set; }
        public string PlatID { get; set; }
        public int plcIndex { get; set; }

        public byte[] ScaleCommandContent
        {
            get { return scaleCommandContent; }
        }

        public bool IsLogined { get; set; }
        public bool IsLoginClicked { get; set; }
        public string UploadNoInfoImg { get; set; }

        public int IsUseVC { get; set; }

        public bool AutoUploadPic { get; set; }

        public string stoStandWayBill { get; set; }
        public float stoStandWeight { get; set; }
        public float stoStandDiff { get; set; }

        private RenbeviaParams()
        {

        }


        public void ReadConfiguration()
        {
            // This name is passed to the error log so that failures can be traced to this method.
            string strMethodName = "ServerParams.ReadConfguration";
            try
            {
                    // The assignments run in order inside one try. An exception at any key keeps
                    // the values already set and leaves the later members at their previous
                    // values.
                    PicBasePath = ConfigHelper.GetConfigString("PicBasePath");
                    FtpPath = ConfigHelper.GetConfigString("FtpPath");
                    FtpUser = ConfigHelper.GetConfigString("FtpUser"); ;
                    FtpPwd = ConfigHelper.GetConfigString("FtpPwd");
                    AutoUploadPic = ConfigHelper.GetConfigBool("AutoUploadPic");
                    LogLevel = ConfigHelper.GetConfigInt("LogLevel");

                    // UTF-8 encoding of the one-character default "E" yields a single byte.
                    scaleCommandContent = Encoding.UTF8.GetBytes(scaleCommand);
                    SuccessVoiceFileName = ConfigHelper.GetConfigString("SuccessVoiceFileName");
                    FailedVoiceFileName = ConfigHelper.GetConfigString("FailedVoiceFileName");
                    // Several configuration keys differ from the property names, for example
                    // TonghangVoiceName, ShowPic, Test, TimeTick and DiskName.
                    TonghangVoiceFileName = ConfigHelper.GetConfigString("TonghangVoiceName");
                    LockVoiceFileName = ConfigHelper.GetConfigString("LockVoiceName");

                    UnbindVoiceFileName = ConfigHelper.GetConfigString("UnbindVoiceName");
                    UserType = ConfigHelper.GetConfigString("UserType");
                    SubmitTime = ConfigHelper.GetConfigInt("SubmitTime");
                    ScanType = ConfigHelper.GetConfigString("ScanType");
                    IsShowPic = ConfigHelper.GetConfigString("ShowPic");
                    PlatID = ConfigHelper.GetConfigString("PlatID");
                    IsTest = ConfigHelper.GetConfigString("Test");
                    CopyVoiceFileName = UnbindVoiceFileName.Replace("unbind.wav", "copy.wav");
                    timeTickInterval = ConfigHelper.GetConfigInt("TimeTick");    //载入配置文件中的数据传送时间间隔
                    UploadNoInfoImg = ConfigHelper.GetConfigString("UploadNoInfoImg");
                    AdjustWeight = ConfigHelper.GetConfigBool("AdjustWeight");
                    diskName = ConfigHelper.GetConfigString("DiskName");
            }
            catch (Exception e)
            {
                
                    // Only the message is logged and the exception is not rethrown. The bootstrap
                    // caller therefore still records the configuration as read successfully.
                    Logger.LogError(strMethodName, "【ServerParams】： Read Configuration Failed : Exception : " + e.Message);
            }
        }
    }
}
