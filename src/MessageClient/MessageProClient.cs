/*
 * Keeps a single TCP client connection to a configured server and raises each received frame as a
 * text message event. ReadConfiguration loads the server IP and port, and Init subscribes
 * ServerTimeTickHandler to the shared time tick and starts a MessageReceiveTask for this instance.
 * On each tick, unless manualClosed is set, the handler probes the server IP into isNetArrived and
 * reconnects under socketLock when the socket is down. The receive task reads length-prefixed
 * frames from ClientSocket and passes each payload to ReceiveEntireMessage. That method decodes
 * the payload as UTF-8 and raises OnMessageEvent under the key MESSAGE_KEY. The server address
 * must be set before a tick can connect.
 */
using System;
using AlleRel.Bussiness;
using AlleRel.Common;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.MessageEargs;
using System.Net.Sockets;
using System.Net;
using System.Text;
namespace AlleRel.MessageClient
{

    /// <summary>
    /// 常规TCP/IP客户端
    /// </summary>
    public class MessageProClient
    {
        #region Constants
        /// <summary>
        /// The receive task sizes its payload buffer to this. It drops the connection when a header
        /// announces a negative length or more than 10240 bytes.
        /// </summary>
        public  const int MAX_FRAME_LENGTH = 10240; // 10 K
        /// <summary>
        /// The receive task uses it for its header buffer and partial reads. BitConverter.ToInt32
        /// reads 4 bytes, so a smaller value makes header parsing throw.
        /// </summary>
        public  const int FRAME_LENGTH = 4; // 长度域占用的字节数
        /// <summary>
        /// Every message raised by ReceiveEntireMessage carries this key, whatever its content.
        /// </summary>
        public  const string MESSAGE_KEY = "ScaleWeight";
        private string serverIp;
        private int serverPort;
        /// <summary>
        /// Prefix for the configuration keys, so ReadConfiguration looks up "ScaleClientRemoteIp"
        /// and "ScaleClientRemotePort".
        /// </summary>
        private String serverKey = "Scale"; //以上两个参数为海康码DWS的TCP客户端连接参数，默认连接

        private const String CLIENT_REMOTE_IP_KEY = "ClientRemoteIp";
        private const string CLIENT_REMOTE_PORT_KEY = "ClientRemotePort";
        #endregion

        // 确认是否已经看到服务器机器的TCP/IP连接了
        private bool isNetArrived;
        // 客户端socket对象
        private Socket clientSocket;

        /// <summary>
        /// While true, the tick handler returns at once: there is no probe and no reconnect until
        /// ManualOpenSocket.
        /// </summary>
        bool manualClosed = false;


        /// <summary>
        /// Taken only by ConnectToServer, so ticks that overlap cannot both open a socket.
        /// </summary>
        object socketLock = new object();
        //计数用变量
        int hasCount = 0;

        #region 系统事件
        public event EventHandler<EargsClientConnect> OnStationConnectEvent;
        public event EventHandler<EargsClientDisconnect> OnStationDisconnectEvent;
        public event EventHandler<EargsMessageReceives> OnMessageEvent;
        #endregion

        #region 构造函数

        private static MessageProClient instance;
        /// <summary>
        /// Created on first access; the private constructor leaves this property as the only way to
        /// get an instance.
        /// </summary>
        public static MessageProClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MessageProClient();
                }
                return instance;
            }
        }

        private MessageProClient()
        {
        }
        #endregion

        #region 属性
        public string ServerIp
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
     
        /// <summary>
        /// 确认是否收到服务器连接
        /// </summary>
        public bool IsNetArrived
        {
            get
            {
                return isNetArrived;
            }

            set
            {
                isNetArrived = value;
            }
        }
        /// <summary>
        /// 客户端Socket对象
        /// </summary>
        public Socket ClientSocket
        {
            get
            {
                return clientSocket;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// 初始化客户端Socket
        /// </summary>
        public void Init()
        {
            // Each call adds another tick subscription and another receive task. If subscribing
            // throws, no task is started.
            try
            {
                ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(ServerTimeTickHandler);
                // Only a result of 0 is logged.
                int addResult = ServiceManager.Instance.CurrentExecutor.Execute(new MessageReceiveTask(this));
                if (addResult == 0)
                {
                    Logger.LogDebug("JsonAccessProClient.Init()", "【MessageClient】： Start receive task successfully.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("JsonAccessProClient.Init()", "【MessageClient】： Init Error--ex ： " + ex.Message);
            }
        }

        /// <summary>
        /// 从配置文件读取配置信息
        /// </summary>
        public void ReadConfiguration()
        {
            String MethodName = "JsonAccessClient.ReadConfguration";
            try
            {
                // If the port lookup throws after the IP lookup succeeded, serverIp is new while
                // serverPort keeps its old value.
                serverIp = ConfigHelper.GetConfigString(serverKey + CLIENT_REMOTE_IP_KEY);
                serverPort = ConfigHelper.GetConfigInt(serverKey + CLIENT_REMOTE_PORT_KEY);
            }
            catch (Exception ex)
            {
                Logger.LogError(MethodName, "【MessageClient】： Read Configuration Failed : Exception : " + ex.Message);
            }
        }

        public void ShutDown()
        {
            // A task renamed with SetTaskName is not found and keeps running.
            if (ServiceManager.Instance.IsTaskRunning(MessageReceiveTask.TASK_NAME))
            {
                //ReceiveTask关闭的时候，清理ReceiveTask。
                IServiceTask taskToShutDown = ServiceManager.Instance.CurrentExecutor.GetTaskByName(MessageReceiveTask.TASK_NAME);
                if (taskToShutDown != null)
                {
                    taskToShutDown.CancelTask();
                }
            }
        }

        /// <summary>
        /// 判断Socket是否连接
        /// </summary>
        /// <returns>true：valid；false：invalid</returns>
        public Boolean IsSocketConnect()
        {
            // Socket.Connected reflects the last send or receive, so it may stay true after the
            // server has gone until an I/O call notices.
            if (clientSocket != null && clientSocket.Connected)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// 触发连接断开事件
        /// </summary>
        public void TriggerStationDisconnectEvent(object sender, EargsClientDisconnect args)
        {
            // Public so the receive task can raise this event; an event can only be invoked inside
            // its own class.
            if (OnStationDisconnectEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsClientDisconnect>(OnStationDisconnectEvent, sender, args);
        }

        //从SocketRecvTask线程发过来的，收到消息进行解码处理的第二步
        public void ReceiveEntireMessage(byte[] realContent)
        {          
            //这里作为消息处理的出口，其他消息分发在外面已经注册的OnMessageEvent事件中体现
            string msg = Encoding.UTF8.GetString(realContent);
            // UTF-8 decoding replaces invalid byte sequences instead of throwing. Contains is an
            // ordinal, case-sensitive test, so "hash" is counted and "Has" is not.
            if (msg.Contains("has"))
            {
                hasCount++;
            }
            EargsMessageReceives args = new EargsMessageReceives(MESSAGE_KEY,msg);

            TriggerMessageReceivedEvent(this, args);
        }
        #endregion

        #region Socket Methods

        /// <summary>
        /// 手动断开Socket
        /// </summary>
        public void ManualCloseSocket()
        {
            // manualClosed is set whether or not a socket was connected, so calling this while
            // disconnected also stops reconnection. The field is nulled in every case.
            try
            {
                manualClosed = true;
                if (IsSocketConnect())
                {
                    // A Receive the receive task is blocked in on this socket then fails, and the
                    // task's catch block logs the error.
                    clientSocket.Close();
                    Logger.LogInfo("CloseWebAccessClientSocket", "【MessageClient】： Socket manually closed successfully.");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("CloseWebAccessClientSocket", "【MessageClient】： Socket manually closed error : " + e.Message);
            }
            finally
            {
                clientSocket = null;
            }
        }

        /// <summary>
        /// Only clears the flag; the next tick that finds the server reachable reconnects.
        /// </summary>
        public void ManualOpenSocket()
        {
            manualClosed = false;
            Logger.LogInfo("CloseWebAccessClientSocket", "【MessageClient】： Socket manually open successfully.");
        }


        /// <summary>
        /// Returns 0 when sent, 1 for a null or empty buffer, 2 when not connected and 3 when Send
        /// throws. Only 2 and 3 are logged as errors.
        /// </summary>
        public int SendContent(byte[] sendBuffer)
        {
            if ((sendBuffer == null) || (sendBuffer.Length == 0))
            {
                return 1;
            }
            //仓库key可以作为入参
            if (!IsSocketConnect())
            {
                Logger.LogError(null, "Socket连接断开,SendRequest无法发送请求指令");
                return 2;
            }
            try
            {
                clientSocket.Send(sendBuffer);
                Logger.LogInfo(null, "SendRequest发送了请求");
                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError(null, "SCK发送请求时捕获异常:" + ex.Message);
                return 3;
            }
        }

        /// <summary>
        /// Runs on each time tick; an unreachable server sets the flag false and returns before any
        /// connect attempt.
        /// </summary>
        private void ServerTimeTickHandler(object sender, EargsTimeTick e)
        {
            if (manualClosed)
            {
                return;
            }
            // isNetArrived is written before the connect check, so the receive task sees
            // reachability even when connecting then fails.
            if (CheckStatus.IsIPConn(this.serverIp, 1000))
            {
                IsNetArrived = true;
            }
            else
            {
                isNetArrived = false;
                return;
            }

            if (!IsSocketConnect())
            {
                Logger.LogWarn("ServerTimeTickHandler", "【MessageClient】：Server lost connection, try to reconnect.");
                ConnectToServer();
            }
        }

        /// <summary>
        /// The tick handler's check ran outside the lock, so it is repeated here before connecting.
        /// </summary>
        private void ConnectToServer()
        {
            lock (socketLock)
            {
                if (IsSocketConnect())
                {
                    return;
                }
                DoConnect();
            }
        }

        /// <summary>
        /// Each attempt uses a new IPv4 stream socket, and serverIp must parse as an address
        /// literal after trimming. Any failure, a null serverIp included, is caught and logged.
        /// Connect blocks until it succeeds or throws.
        /// </summary>
        private void DoConnect()
        {
            String MethodName = "DoConnect";
            try
            {
                Socket temp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(serverIp.Trim()), serverPort);
                temp.Connect(endpoint);
                if (temp.Connected)
                {
                    // Assigned only after the connect succeeded, so readers never see a socket
                    // that is not yet connected.
                    clientSocket = temp;
                    Logger.LogInfo(MethodName, "【MessageClient】： Socket connected to server --【" + this.serverIp + "】");
                    // Raised with socketLock still held, because ConnectToServer calls DoConnect
                    // inside the lock.
                    TriggerStationConnectEvent(this, new EargsClientConnect());
                }
                else
                {
                    Logger.LogWarn(MethodName, "【MessageClient】： Socket connected failed.");
                }
            }
            catch (Exception e)
            {
                Logger.LogError(null, "【MessageClient】： Socket connecting exception : " + e.Message);
            }
        }
        #endregion

        #region Event Methods


        private void TriggerMessageReceivedEvent(object sender, EargsMessageReceives args)
        {
            if (OnMessageEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsMessageReceives>(OnMessageEvent, sender, args);
        }
        #endregion

        #region Comu Event Methods

        private void TriggerStationConnectEvent(object sender, EargsClientConnect args)
        {
            if (OnStationConnectEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsClientConnect>(OnStationConnectEvent, sender, args);
        }
        #endregion
    }
}
