using AlleRel;
using AlleRel.Common.Log;
using AlleRel.Common;
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using AlleRel.Common.Eargs;
using AlleRel.MessageEargs;
using AlleRel.Common.Threads;

namespace AlleRel.HttpClient
{
    /// <summary>
    /// scale 作为client
    /// </summary>
    public class HttpProClient
    {

        /// <summary>
        /// 每一帧的最大长度
        /// </summary>
        public const int MAX_FRAME_LENGTH = 10 * 1024;

        /// <summary>
        /// Not used by any code in this class.
        /// </summary>
        public const int FRAME_LENGTH = 12;

        /// <summary>
        /// 从读取链路消息时，得到的消息key
        /// </summary>
        public const string MESSAGE_KEY = "ScaleWeight";

        private const string CLIENT_REMOTE_IP_KEY = "ClientRemoteIp";

        private const string CLIENT_REMOTE_PORT_KEY = "ClientRemotePort";

        public event EventHandler<EargsClientConnect> OnStationConnectEvent;

        public event EventHandler<EargsClientDisconnect> OnStationDisconnectEvent;

        public event EventHandler<EargsMessageReceives> OnMessageEvent;


        /// <summary>
        /// 单实例
        /// </summary>
        private static HttpProClient instance;
        /// <summary>
        /// Lazy creation without a lock; two threads reading Instance at the same moment could each
        /// build an instance.
        /// </summary>
        public static HttpProClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HttpProClient();
                }
                return instance;
            }
        }

        private String serverKey = "Scale";

        private String serverIp;

        private int serverPort;

        /// <summary>
        /// 网络是否可达状态
        /// </summary>
        private bool isNetArrived = false;

        Socket clientSocket = null;

        private object socketLock = new object();

        /// <summary>
        /// 是否手动关闭了socket
        /// </summary>
        private bool manualClosed = false;

        private HttpProClient()
        {

        }

        public String ServerIp
        {
            get
            {
                return serverIp;
            }
            set
            {
                serverIp = value;
            }
        }

        public int ServerPort
        {
            get
            {
                return serverPort;
            }
            set
            {
                serverPort = value;
            }
        }

        public bool IsNetArrived
        {
            get
            {
                return this.isNetArrived;
            }
            set
            {
                this.isNetArrived = value;
            }
        }

        public Socket ClientSocket
        {
            get
            {
                return clientSocket;
            }
        }

        public void Init()
        {
            try
            {

            }
            catch (Exception e)
            {
                Logger.LogError("HttpProClient.Init()", "【HttpClient】： Init Error--ex ： " + e.Message);
            }
        }

        /// <summary>
        /// 读取socket的相关配置
        /// </summary>
        public void ReadConfiguration()
        {
            String tag = "JsonAccessClient.ReadConfguration";
            try
            {
                // Keys are built by prefixing serverKey, for example "Scale" + "ClientRemoteIp"
                // gives "ScaleClientRemoteIp". On a read failure the error is only logged, so the
                // earlier values stay in place.
                serverIp = ConfigHelper.GetConfigString(serverKey + CLIENT_REMOTE_IP_KEY);
                serverPort = ConfigHelper.GetConfigInt(serverKey + CLIENT_REMOTE_PORT_KEY);

            }
            catch (Exception e)
            {
                Logger.LogError(tag, "【HttpClient】： Read Configuration Failed : Exception : " + e.Message);
            }
        }


        public void ShutDown()
        {
            // Only a task that is currently running is cancelled; otherwise nothing happens.
            if (ServiceManager.Instance.IsTaskRunning(HttPostTask.TASK_NAME))
            {
                IServiceTask task = ServiceManager.Instance.CurrentExecutor.GetTaskByName(HttPostTask.TASK_NAME);
                if (null != task)
                {
                    task.CancelTask();
                }
            }
            
        }


        public bool IsSocketConnect()
        {
            return  (null != clientSocket && clientSocket.Connected);
        }

        public void TriggerStationDisconnectEvent(object sender, EargsClientDisconnect args)
        {
            if (null != OnStationDisconnectEvent)
            {
                EventHandlerTrigger.TriggerEvent<EargsClientDisconnect>(OnStationDisconnectEvent, sender, args);
            }
        }

        public void ReceiveEntireMessage(byte[] realContent)
        {
            // Decodes with the system's default ANSI code page, so the sender must use the same
            // encoding.
            string strMessage = Encoding.Default.GetString(realContent);
            Logger.LogDebug("ReceiveEntireFrame", "【MessageContent】： " + strMessage);
            EargsMessageReceives e = new EargsMessageReceives(MESSAGE_KEY, strMessage);
            TriggerMessageReceivedEvent(this, e);
        }

        public void ManualCloseSocket()
        {

            try
            {
                // Set whether or not a live socket is closed, which makes the timer stop
                // reconnecting until ManualOpenSocket clears it.
                manualClosed = true;
                if (IsSocketConnect())
                {
                    clientSocket.Close();
                    Logger.LogInfo("CloseWebAccessClientHttp", "【HttpClient】： HttpClient manually closed successfully.");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("CloseWebAccessClientHttp", "【HttpClient】： HttpClient manually closed error : " + e.Message);
            }
            finally
            {
                // Always cleared, even after a failed close, so IsSocketConnect reports false
                // afterwards.
                clientSocket = null;
            }

        }

        public void ManualOpenSocket()
        {
            manualClosed = false;
            Logger.LogInfo("OpenWebAccessClientHttp", "【HttpClient】： HttpClient manually open successfully.");
        }

        public int SendContent(byte[] sendBuffer)
        {
            return 0;
        }


        /// <summary>
        /// 定时器钩子函数
        /// </summary>
        /// <param name="args"></param>
        private void ServerTimeTickHandler(object sender, EargsTimeTick e)
        {

            // A manual close suppresses both the reachability probe and any reconnect attempt.
            if (manualClosed)
            {
                return;
            }

            // Reconnects only while the server IP answers within 1000 ms; an unreachable server
            // sets the flag false and skips the connect.
            if (CheckStatus.IsIPConn(serverIp, 1000))
            {
                this.IsNetArrived = true;
            }
            else
            {
                this.isNetArrived = false;
                return;
            }

            if (!IsSocketConnect())
            {
                Logger.LogWarn("ServerTimeTickHandler", "【HttpClient】：Server lost connection, try to reconnect.");
                ConnectToServer();
            }

        }

        private void ConnectToServer()
        {
            lock (socketLock)
            {
                // Checked again under the lock so that two ticks cannot both open a socket.
                if (IsSocketConnect())
                {
                    return;
                }

                DoConnect();
            }
        }

        /// <summary>
        /// 连接到服务器
        /// </summary>
        private void DoConnect()
        {
            String tag = "DoConnect";
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Throws on a config IP that cannot be parsed; the catch logs it and the
                // connection stays absent.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(serverIp.Trim()), serverPort);
                socket.Connect(endPoint);
                // The new socket is stored, and the connect event raised, only when Connect
                // succeeds.
                if (socket.Connected)
                {
                    clientSocket = socket;
                    Logger.LogInfo(tag, "【HttpClient】： Socket connected to server --【" + serverIp + "】");
                    TriggerStationConnectEvent(this, new EargsClientConnect());
                }
                else
                {
                    Logger.LogWarn(tag, "【HttpClient】： Socket connected failed.");
                }
            }
            catch (Exception e)
            {
                Logger.LogError(null, "【HttpClient】： Socket connecting exception : " + e.Message);
            }
        } 

        private void TriggerMessageReceivedEvent(object sender, EargsMessageReceives args)
        {
            if (null != OnMessageEvent)
            {
                EventHandlerTrigger.TriggerEvent<EargsMessageReceives>(OnMessageEvent, sender, args);
            }
        }

        /// <summary>
        /// 触发connect事件
        /// </summary>
        private void TriggerStationConnectEvent(object sender, EargsClientConnect args)
        {
            if (null != OnStationConnectEvent)
            {
                EventHandlerTrigger.TriggerEvent<EargsClientConnect>(OnStationConnectEvent, sender, args);
            }
        }


        #region private methods

        #endregion      
    }
}
