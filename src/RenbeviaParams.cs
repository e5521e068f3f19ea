/*
 * A process-wide settings singleton. It holds constants, public fields with built-in defaults, and
 * properties that keep their type defaults until something assigns them. ReadConfiguration, called
 * from RenbeviaBootStrap.ReadConfiguration, fills a subset of them from configuration keys through
 * ConfigHelper and prepares the scale command bytes. Other members, such as the login, session and
 * loading-mode state, are not assigned anywhere in this class. Code that reads a value before
 * ReadConfiguration runs sees only the defaults declared here.
 */
using System;
using System.Text;
using System.Collections;
using AlleRel.Common;
using AlleRel.Common.Log;

namespace AlleRel
{
    public class RenbeviaParams
    {
        /// <summary>
        /// These are static but not const, so they can be reassigned at run time. Their text is the
        /// same as what bool.ToString() returns.
        /// </summary>
        public static string FALSE_DEFINE = "False";
        public static string TRUE_DEFINE = "True";
        public const int MAXLINES = 100;  //每次取100行
        public const double SYSTEM_TIMER_ELAPSED_INTERVAL = 20000; //20 seconds
        public const int SCAN_RECEIVE = 1; //收件标识
        public const int SCAN_ARRIVE = 0; //到件标识

        /// <summary>
        /// Filled from scaleCommand in ReadConfiguration and null before that. Changing scaleCommand
        /// later does not update it.
        /// </summary>
        private byte[] scaleCommandContent;
        /// <summary>
        /// ReadConfiguration encodes this string as UTF-8 into scaleCommandContent. The default "E"
        /// becomes a one-byte array.
        /// </summary>
        public string scaleCommand = "E";
        /// <summary>
        /// This is an untyped ArrayList, so items come back as object and callers must cast them.
        /// </summary>
        public ArrayList m_arListInsertFailData = new ArrayList();
        /// <summary>
        /// The default of 10000 lasts only until ReadConfiguration overwrites it from the TimeTick
        /// key.
        /// </summary>
        public int timeTickInterval = 10000;      //系统Grid刷新时间
        /// <summary>
        /// Set to the moment the singleton is first created through Instance.
        /// </summary>
        public DateTime dtLastScanTime = DateTime.Now;
        public string strPicDir = "";
        public double DepOverWeight = 10;
        public double ArrivalOverWeight =10;
        public string currentMode = "";
        public bool IsDbConnect;
        /// <summary>
        /// Created on the first access to Instance. The private constructor sets nothing, so every
        /// other member starts at its declared default.
        /// </summary>
        private static RenbeviaParams instance;
        /// <summary>
        /// ReadConfiguration overwrites this from the DiskName key. "D" remains only if that read
        /// is never reached.
        /// </summary>
        public string diskName = "D";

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

        private RenbeviaParams()
        {
        }

        #region  属性

        /// <summary>
        /// 日志详细级别
        /// </summary>
        public int LogLevel { get; set; }

        /// <summary>
        /// 主界面
        /// </summary>
        public MainWindow AppMainWindow { get; set; }

        /// <summary>
        /// 指向拍照exe
        /// </summary>
        public string CameraPath { get; set; }

        /// <summary>
        /// 扫描全局设置参数
        /// </summary>
        public string SuccessVoiceFileName { get; set; }

        public string FailedVoiceFileName { get; set; }

        public string TonghangVoiceFileName { get; set; }

        public string LockVoiceFileName { get; set; }

        /// <summary>
        /// No configuration key holds this value. ReadConfiguration derives it from
        /// UnbindVoiceFileName.
        /// </summary>
        public string CopyVoiceFileName { get; set; }

        public string UnbindVoiceFileName { get; set; }

        /// <summary>
        /// 图片根路径
        /// </summary>
        public string PicBasePath { get; set; }

        /// <summary>
        /// 是否显示登录界面
        /// </summary>
        public string IsShowLogin { get; set; }

        /// <summary>
        /// 是否显示图片
        /// </summary>
        public string IsShowPic { get; set; }

        /// <summary>
        /// 商家类型
        /// </summary>
        public string UserType { get; set; }

        /// <summary>
        /// 称重延迟时间
        /// </summary>
        public int SubmitTime { get; set; }

        /// <summary>
        /// 会话编码
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string LoginEmpCode { get; set; } = "";

        /// <summary>
        /// 密码
        /// </summary>
        public string LoginPwd { get; set; }

        /// <summary>
        /// ftp路径
        /// </summary>
        public string FtpPath { get; set; }

        /// <summary>
        /// ftp用户名
        /// </summary>
        public string FtpUser { get; set; }

        /// <summary>
        /// ftp密码
        /// </summary>
        public string FtpPwd { get; set; }

        /// <summary>
        /// 扫描规则
        /// </summary>
        public string BarCodeRule { get; set; }

        /// <summary>
        ///ftp指定目录
        /// </summary>
        public string FtpRemoteDir { get; set; }

        /// <summary>
        /// ftp主机地址
        /// </summary>
        public string FtpHost { get; set; }

        /// <summary>
        /// 扫描模式
        /// </summary>
        public string ScanType { get; set; }

        /// <summary>
        /// 测试标志
        /// </summary>
        public string IsTest { get; set; }

        /// <summary>
        /// 客户端程序角色（1:智能服务网点 2:集团件揽派操作）
        /// </summary>
        public int ClientProgramRole { get; set; }

        /// <summary>
        /// 条码文件保存目录
        /// </summary>
        public string BarCodeFilePath { get; set; }

        /// <summary>
        /// 机器标识  
        /// </summary>
        public string PlatID { get; set; }

        public int plcIndex { get; set; }

        /// <summary>
        /// 扫描结尾命令字
        /// </summary>
        public byte[] ScaleCommandContent
        {
            // The getter returns the array itself, so a caller that changes its bytes changes what
            // every other reader sees.
            get
            {
                return this.scaleCommandContent;
            }
        }

        /// <summary>
        /// 是否已经登录
        /// </summary>
        public bool IsLogined { get; set; }

        /// <summary>
        /// 是否已经点击了登录
        /// </summary>
        public bool IsLoginClicked { get; set; }

        /// <summary>
        /// 无问题件默认图片
        /// </summary>
        public string UploadNoInfoImg { get; set; }

        /// <summary>
        /// 是否使用vc分拣信息 0 不使用，1使用
        /// </summary>
        public int IsUseVC { get; set; }

        /// <summary>
        /// 是否自动上传图片
        /// </summary>
        public bool AutoUploadPic { get; set; }

        /// <summary>
        /// 配载模式
        /// </summary>
        public string stoPattern { get; set; }

        /// <summary>
        /// 配载模式运单号
        /// </summary>
        public string stoStandWayBill { get; set; }

        /// <summary>
        /// 配载模式标准重量
        /// </summary>
        public float stoStandWeight { get; set; }

        /// <summary>
        /// 配载、出发进入配载模式标准配差
        /// </summary>
        public float stoStandDiff { get; set; }

        /// <summary>
        /// 配载模式下 重量节点，0为出发，1为配载
        /// </summary>
        public int IsWeight { get; set; }

        /// <summary>
        /// 是否出发配载模式
        /// </summary>
        public bool isStoDepMode;

        /// <summary>
        /// 是否登录成功
        /// </summary>
        public bool isLoginedIn;

        /// <summary>
        /// 集包号
        /// </summary>
        public string hubCode { get; set; }

        /// <summary>
        /// 集包线路号
        /// </summary>
        public string lineCode { get; set; }

        /// <summary>
        /// 出发出发重量是否得调秤
        /// </summary>
        public bool IsDepWeightCare;

       
        /// <summary>
        /// 到件重量是否得调秤
        /// </summary>
        public bool IsArrivalWeightCare;

        /// <summary>
        /// 教堂卡号解析规则
        /// </summary>
        public string jtPattern { get; set; }

        public double randomWeight { get; set; }

        /// <summary>
        /// 人工调秤标志
        /// </summary> 
        public bool AdjustWeight;


        public string currentType = "";

        public bool hasLoginOut = false;

        public string LoginID { get; set; }

        public string RealName { get; set; }

        public string Pattern { get; set; }

        public int layer { get; set; }

        /// <summary>
        /// 组内登陆外IP
        /// </summary>
        public string linkLoginUrl { get; set; }

        /// <summary>
        /// 图片上传Ip
        /// </summary>
        public string imageUploadUrl { get; set; } = "";

        /// <summary>
        /// 安全密钥
        /// </summary>
        public string secretKey { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        public string deviceCode { get; set; }

        /// <summary>
        /// 安全验证头
        /// </summary>
        public string fromAppkey { get; set; }

        /// <summary>
        /// 安全验证头
        /// </summary>
        public string fromAppcode { get; set; }

        /// <summary>
        /// 安全验证头
        /// </summary>
        public string toAppKey { get; set; }

        /// <summary>
        /// 安全验证头
        /// </summary>
        public string toAppCode { get; set; }

        /// <summary>
        /// 是否自动上传图片
        /// </summary>
        public int uploadLocal { get; set; }

        /// <summary>
        /// 出发组码
        /// </summary>
        public int opCode { get; set; }

        /// <summary>
        /// 每层月台数
        /// </summary>
        public int eachLayerPlatNum { get; set; }

        #endregion      

        /// <summary>
        /// 打开配置文件
        /// </summary>
        public void ReadConfiguration()
        {
            // This name is used as the log source when a read fails.
            string objMethodName = "ServerParams.ReadConfguration";

            // A single try covers every read. If one lookup throws, the assignments after it are
            // skipped and those fields keep their defaults or earlier values. The error is logged
            // and not rethrown, so the caller sees no failure.
            try
            {
                //教堂卡号解析
                jtPattern = "^(JT)[0-9]{13}$|^(55)[0-9]{13}$";

                // jtPattern, set just above, comes from a literal, so it is set even if this first
                // lookup throws. The regex is anchored at both ends and accepts "JT" or "55"
                // followed by exactly 13 digits: "JT1234567890123" matches, and a 14-digit tail
                // does not.
                PicBasePath = ConfigHelper.GetConfigString("PicBasePath");
                FtpPath = ConfigHelper.GetConfigString("FtpPath");
                FtpUser = ConfigHelper.GetConfigString("FtpUser");
                FtpPwd = ConfigHelper.GetConfigString("FtpPwd");
                BarCodeRule = ConfigHelper.GetConfigString("BarCodeRule");
                AutoUploadPic = ConfigHelper.GetConfigBool("AutoUploadPic");
                // scaleCommandContent is encoded next from the current scaleCommand. If any lookup
                // up to here throws, ScaleCommandContent stays null.
                LogLevel = ConfigHelper.GetConfigInt("LogLevel");

                //准备好扫描分拣条码时的下发的协议定义内容，提供给SEL读取AD之后使用的。 
                this.scaleCommandContent = System.Text.Encoding.UTF8.GetBytes(scaleCommand);
                this.SuccessVoiceFileName = ConfigHelper.GetConfigString("SuccessVoiceFileName");
                this.FailedVoiceFileName = ConfigHelper.GetConfigString("FailedVoiceFileName");
                // From here on some key names differ from the property names: TonghangVoiceName,
                // LockVoiceName and UnbindVoiceName fill the matching *VoiceFileName properties.
                this.TonghangVoiceFileName = ConfigHelper.GetConfigString("TonghangVoiceName");
                this.LockVoiceFileName = ConfigHelper.GetConfigString("LockVoiceName");
                this.UnbindVoiceFileName = ConfigHelper.GetConfigString("UnbindVoiceName");
                this.UserType = ConfigHelper.GetConfigString("UserType");
                this.SubmitTime = ConfigHelper.GetConfigInt("SubmitTime");
                this.ScanType = ConfigHelper.GetConfigString("ScanType");
                // IsShowPic reads the ShowPic key and IsTest reads the Test key. Both keep the raw
                // string.
                this.IsShowPic = ConfigHelper.GetConfigString("ShowPic");
                this.PlatID = ConfigHelper.GetConfigString("PlatID");
                this.IsTest = ConfigHelper.GetConfigString("Test");
                this.CopyVoiceFileName = UnbindVoiceFileName.Replace("unbind.wav","copy.wav");
                // This replaces the declared default of 10000.
                this.timeTickInterval = ConfigHelper.GetConfigInt("TimeTick");
                this.UploadNoInfoImg = ConfigHelper.GetConfigString("UploadNoInfoImg");
                this.AdjustWeight = ConfigHelper.GetConfigBool("AdjustWeight");

                // The DiskName key replaces the "D" default. hubCode and lineCode use their own
                // property names as keys.
                this.diskName = ConfigHelper.GetConfigString("DiskName");
                this.hubCode = ConfigHelper.GetConfigString("hubCode");
                this.lineCode = ConfigHelper.GetConfigString("lineCode");
            }
            catch (Exception e)
            {
                Logger.LogError(objMethodName, "【ServerParams】： Read Configuration Failed : Exception : " + e.Message);
            }
        }
    }
}
