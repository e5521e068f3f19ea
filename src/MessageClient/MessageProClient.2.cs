/*
 * A singleton TCP client that keeps one connection to a configured server and raises events when
 * it connects, loses the server, or receives a message. ReadConfiguration sets serverIp and
 * serverPort, and Init subscribes to a server time tick and starts a MessageReceiveTask through
 * the service executor. On each tick, unless a manual close is in effect, the client checks that
 * the host is reachable and reconnects under a lock if the socket is down. The receive task reads
 * framed bodies from ClientSocket and passes each one to ReceiveEntireMessage, which decodes it
 * and raises OnMessageEvent. SendContent writes raw bytes and returns an integer status.
 */
using System;
using System.Linq;
using System.Text;
using AlleRel.Common;
using System.Net.Sockets;

using System.Net;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.Common.Eargs;
using AlleRel.MessageEargs;
using AlleRel.Bussiness;

namespace AlleRel.MessageClient
{
    public class MessageProClient
    {
        /// <summary>
        /// Upper bound in bytes for a frame body; the receive task closes the connection when a
        /// length header exceeds 10240 and sizes its body buffer to this value.
        /// </summary>
        public const int MAX_FRAME_LENGTH = 1024 * 10; // 10KB

        /// <summary>
        /// Size in bytes of the length header before each body; the receive task reads exactly this
        /// many bytes and decodes them as a big-endian Int32.
        /// </summary>
        public const int FRAME_LENGTH = 4;
        /// <summary>
        /// Key placed on every EargsMessageReceives raised by ReceiveEntireMessage, whatever the
        /// message text is.
        /// </summary>
        public const string MESSAGE_KEY = "ScaleWeight";

        public event EventHandler<EargsClientConnect> OnStationConnectEvent;
        public event EventHandler<EargsClientDisconnect> OnStationDisconnectEvent;
        public event EventHandler<EargsMessageReceives> OnMessageEvent;

        /// <summary>
        /// 单例运行
        /// </summary>
        private static MessageProClient instance = null;

        /// <summary>
        /// The instance is created on the first read; because the constructor is private, this
        /// property is the only way to get one.
        /// </summary>
        public static MessageProClient Instance
        {
            get
            {

                if (instance == null)
                {
                    instance = new MessageProClient();
                }
                return MessageProClient.instance;
            }
        }

        #region config item key
        private string serverIp;
        private int serverPort;

        public string ServerIp
        {
            get { return serverIp; }
            set { serverIp = value; }
        }

        public int ServerPort
        {
            get { return serverPort; }
            set { serverPort = value; }
        }
        /// <summary>
        /// Prefix for configuration keys: combined with the constants below it gives
        /// "ScaleClientRemoteIp" and "ScaleClientRemotePort".
        /// </summary>
        private string serverKey = "Scale";
        private const string CLIENT_REMOTE_IP_KEY = "ClientRemoteIp";
        private const string CLIENT_REMOTE_PORT_KEY = "ClientRemotePort";

        #endregion

        /// <summary>
        /// Holds the result of the last reachability check in the tick handler; the receive task
        /// reads it and idles for two seconds while it is false.
        /// </summary>
        private bool isNetArrived = false;

        public bool IsNetArrived
        {
            get { return isNetArrived; }
            set { isNetArrived = value; }
        }

        /// <summary>
        /// DoConnect replaces this only after a successful connect, and ManualCloseSocket clears
        /// it; the receive task reads it through ClientSocket.
        /// </summary>
        private Socket clientSocket = null;

        public Socket ClientSocket
        {
            get { return clientSocket; }
        }

        /// <summary>
        /// ConnectToServer holds this lock while it rechecks and connects, so overlapping connect
        /// attempts cannot both create and store a socket.
        /// </summary>
        private object socketLock = new object();//socket锁，负责保持原子操作

        //条过网络的手动关闭，避免重连
        private bool manualClosed = false;

        private MessageProClient()//单例模式（无可代替），这里用private来修饰
        {
            
        }

        #region 核心方法

        /// <summary>
        /// Subscribes to the server time tick, which drives connection and reconnection, then hands
        /// a MessageReceiveTask to the current executor. An Execute result of 0 is logged as
        /// success, and any other result is not reported. Exceptions are logged, not rethrown.
        /// ReadConfiguration needs to run first, because the tick handler uses serverIp and
        /// serverPort.
        /// </summary>
        public void Init()
        {
            try
            {
                ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(ServerTimeTickHandler);

                MessageReceiveTask task = new MessageReceiveTask(this);
                if (ServiceManager.Instance.CurrentExecutor.Execute(task) == 0)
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
        /// 读取配置信息
        /// </summary>
        public void ReadConfiguration()
        {
            string funcName = "JsonAccessClient.ReadConfguration";
            try
            {
                // Reads the address and port under the combined keys. If either read throws, the
                // error is logged and any field not yet assigned keeps its earlier value, which is
                // null and 0 before the first successful read.
                this.serverIp = ConfigHelper.GetConfigString(serverKey + CLIENT_REMOTE_IP_KEY);
                this.serverPort = ConfigHelper.GetConfigInt(serverKey + CLIENT_REMOTE_PORT_KEY);
            }
            catch (System.Exception e)
            {
                Logger.LogError(funcName,"【MessageClient】： Read Configuration Failed : Exception : "
                    + e.Message);
            }
        }

        /// <summary>
        /// 关闭通知
        /// </summary>
        public void ShutDown()
        {
            //检查任务是否执行没有？
            if (ServiceManager.Instance.IsTaskRunning(MessageReceiveTask.TASK_NAME))
            {
                //处理接收端任务，唤醒执行
                IServiceTask receivetask = ServiceManager.Instance.CurrentExecutor.GetTaskByName(MessageReceiveTask.TASK_NAME);
                if (receivetask != null)
                {
                    // Only the receive task is cancelled. The socket and the tick subscription
                    // stay as they are, so the tick handler can still reconnect unless
                    // ManualCloseSocket was called.
                    receivetask.CancelTask();
                }
            }
        }

        /// <summary>
        /// 检查socket是否处于连接状态
        /// </summary>
        /// <returns>连接返回true，否则false</returns>
        public bool IsSocketConnect()
        {
            // Socket.Connected reflects the state as of the last send or receive, so a peer that
            // vanished without closing can still read as connected until an operation fails.
            return clientSocket != null && clientSocket.Connected;
        }

        /// <summary>
        /// 触发客户端断开连接
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="args">站台断开连接事件参数</param>
        public void TriggerStationDisconnectEvent(object sender, EargsClientDisconnect args)
        {
            // Public so the receive task can report a lost server; the null check skips the call
            // when no handler is subscribed.
            if (OnStationDisconnectEvent != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsClientDisconnect>(OnStationDisconnectEvent, sender, args);
            }
        }

        #endregion

        #region 消息接收
        /// <summary>
        /// 消息接收完毕
        /// </summary>
        /// <param name="realContent"></param>
        public void ReceiveEntireMessage(Byte[] realContent)
        {
            // Bodies are decoded as UTF-8. Either branch below wraps the text with MESSAGE_KEY and
            // raises OnMessageEvent.
            string message = Encoding.UTF8.GetString(realContent);

            //是否带有Packet标识

            if(message.Contains("Packet") && !RenbeviaParams.Instance.isLoginedIn)
            {
                //生成接收消息的事件参考类
                EargsMessageReceives eActEargs = new EargsMessageReceives(MESSAGE_KEY, message);

                //出发接收事件
                TriggerMessageReceivedEvent(this, eActEargs);
            }
            else
            {
                //生成接收消息的事件参考类
                EargsMessageReceives eActEargs = new EargsMessageReceives(MESSAGE_KEY, message);

                //出发接收事件
                TriggerMessageReceivedEvent(this, eActEargs);
            }
        }

        #endregion

        #region socket连接

        /// <summary>
        /// 作为客户端关闭Socket连接
        /// </summary>
        public void ManualCloseSocket()
        {
            try
            {
                // Flagged in every case, so calling this while disconnected stops reconnection
                // too; only a connected socket is closed.
                manualClosed = true;//说明是手动断开连接
                if (IsSocketConnect())
                {
                    clientSocket.Close();

                    Logger.LogInfo("CloseWebAccessClientSocket", "【MessageClient】： Socket manually closed successfully.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("CloseWebAccessClientSocket", "【MessageClient】： Socket manually closed error : " + ex.Message);
            }
            finally
            {
                // Cleared even if Close threw, so IsSocketConnect reports false afterwards and the
                // receive task idles.
                clientSocket = null;
            }
        }

        /// <summary>
        /// 手动重连
        /// </summary>
        public void ManualOpenSocket()
        {
            // Only clears the flag and opens no socket; the next tick handler run reconnects if
            // the host is reachable.
            manualClosed = false;

            Logger.LogInfo("CloseWebAccessClientSocket", "【MessageClient】： Socket manually open successfully.");

        }
        #endregion

        /// <summary>
        /// 触发tick事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">队列tick事件参数</param>
        private void ServerTimeTickHandler(object sender, EargsTimeTick e)
        {
            // After ManualCloseSocket, neither the reachability flag nor the connection is
            // touched, which keeps the client offline until ManualOpenSocket is called.
            if (manualClosed)
            {
                return;
            }

            // The reachability check runs with 1000 as its second argument. On failure the method
            // stops before any connect attempt and isNetArrived turns false.
            if (CheckStatus.IsIPConn(serverIp, 1000))
            {
                IsNetArrived = true;
            }
            else
            {
                isNetArrived = false;
                return;//ping不通就直接返回
            }

            // Reconnects only when the host is reachable and the socket is not connected, so a
            // live connection is left alone on every tick.
            if (!IsSocketConnect()) //尝试重连
            {
                Logger.LogWarn("ServerTimeTickHandler", "【MessageClient】：Server lost connection, try to reconnect.");
                ConnectToServer();
            }
        }

        /// <summary>
        /// 连接到服务器，
        /// </summary>
        private void ConnectToServer()
        {
            lock (socketLock)//对socket进行锁定操作
            {
                // Rechecked inside the lock because another caller may have connected between the
                // unlocked check in the tick handler and acquiring the lock.
                if (IsSocketConnect()) //即便获取锁定的情况也需要不壮
                {
                    return;
                }

                //连接到地服务器
                DoConnect();
            }
        }

        /// <summary>
        /// 连接到服务器
        /// </summary>
        private void DoConnect()
        {
            string funcName = "DoConnect";
            // Connect blocks the calling thread. A null or unparsable serverIp, a refused
            // connection or a timeout throws, and the exception is logged with clientSocket left
            // unchanged.
            try
            {
                //创建一个socket
                Socket _tempSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                //创建一个socket地址
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(serverIp.Trim()), serverPort);

                //连接到地址结果
                _tempSocket.Connect(endPoint);

                // The new socket is stored in clientSocket only after it reports connected, and
                // the connect event is raised while ConnectToServer still holds socketLock.
                if (_tempSocket.Connected)//说明连接到了对应的主机
                {
                    clientSocket = _tempSocket;

                    Logger.LogInfo(funcName, "【MessageClient】： Socket connected to server --【" + serverIp + "】");

                    //触发连接到服务器事件
                    TriggerStationConnectEvent(this, new EargsClientConnect());
                }
                else
                {
                    Logger.LogWarn(funcName, "【MessageClient】： Socket connected failed.");
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(null, "【MessageClient】： Socket connecting exception : " + ex.Message);
            }
        }

        #region 发送消息

        /// <summary>
        /// 发送请求过程
        /// </summary>
        public int SendContent(Byte[] sendBuffer)
        {
            //如果内容为null者，直接返回
            if (sendBuffer == null || sendBuffer.Length == 0)
            {
                // Status codes: 1 for a null or empty buffer, 2 when not connected, 3 when Send
                // throws, 0 on success.
                return 1;
            }

            if (!IsSocketConnect())
            {
                Logger.LogError(null, "Socket连接断开,SendRequest无法发送请求指令");
                return 2;
            }

            //发送给服务器
            try
            {
                // The buffer is sent as given, with no length header added here, so a caller
                // talking to a framed peer must add the prefix itself.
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
        /// 触发消息接受到事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="args">接受到消息的事件参数</param>
        private void TriggerMessageReceivedEvent(object sender, EargsMessageReceives args)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (OnMessageEvent != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsMessageReceives>(OnMessageEvent, sender, args);
            }
        }

        /// <summary>
        /// 触发客户端发送连接事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="args">站台连接事件参数</param>
        private void TriggerStationConnectEvent(object sender, EargsClientConnect args)
        {
            if (OnStationConnectEvent != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsClientConnect>(OnStationConnectEvent, sender, args);
            }
        }
        #endregion
    }
}
