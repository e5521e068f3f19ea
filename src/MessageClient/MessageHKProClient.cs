/*
 * Keeps a single TCP client connection to a configured server and turns each frame it receives
 * into a sort-message event. ReadConfiguration loads the server IP and port, and Init subscribes
 * ServerTimeTickHandler to the shared time tick and starts a MessageHKReceiveTask bound to this
 * instance. On each tick, unless manualClosed is set, the handler probes the server IP and stores
 * the result in isNetArrived. If the socket is not connected, it then connects under socketLock.
 * The receive task reads frames from ClientSocket and passes each payload to ReceiveEntireMessage,
 * which decodes it with PacketInfo and raises OnSortMessageEvent. The server address must be set
 * before a tick can connect, because DoConnect parses serverIp.
 */
using System;
using System.Net;
using System.Net.Sockets;
using AlleRel.Bussiness;
using AlleRel.Common;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.MessageEargs;

namespace AlleRel.MessageClient
{

    /// <summary>
    ///  海康codesdk的专用client
    /// </summary>
    public class MessageHKProClient
    {
        /// <summary>
        /// The receive task sizes its payload buffer to this. It closes the connection when a
        /// header announces a negative length or one above this value.
        /// </summary>
        public const int MAX_FRAME_LENGTH = 10240;
        public const int FRAME_LENGTH = 2;
        public const string MESSAGE_KEY = "ScaleWeight";

        private string serverIp;
        private int serverPort;
        /// <summary>
        /// Prefix for the configuration keys, so ReadConfiguration looks up "HKRemoteIp" and
        /// "HKRemotePort".
        /// </summary>
        private String serverKey = "HK"; //以上两个参数为海康码DWS专用的TCP客户端连接参数，默认连接

        private const String CLIENT_REMOTE_IP_KEY = "RemoteIp";
        private const string CLIENT_REMOTE_PORT_KEY = "RemotePort";

        /// <summary>
        /// Written by the tick handler from the reachability probe. The receive task reads it, and
        /// while it is false the task sleeps 2 seconds and returns.
        /// </summary>
        private bool isNetArrived;
        /// <summary>
        /// Assigned only by DoConnect after a connect succeeds, and set to null by
        /// ManualCloseSocket. The receive task closes it on end of stream or a bad header, and the
        /// next tick then opens a new one.
        /// </summary>
        private Socket clientSocket;
        /// <summary>
        /// Taken only by ConnectToServer, so two ticks that overlap cannot both open a socket.
        /// </summary>
        object socketLock = new  object();
        /// <summary>
        /// While true, the tick handler returns at once, so there is no probe and no reconnect
        /// until ManualOpenSocket clears it.
        /// </summary>
        bool manualClosed = false;

        int hasCount = 0;

        public event EventHandler<EargsClientConnect> OnStationConnectEvent;
        public event EventHandler<EargsClientDisconnect> OnStationDisconnectEvent;
        public event EventHandler<EargsMessageReceives> OnMessageEvent;
        //新增事件等
        public event EventHandler<EargsSortMessageReceived> OnSortMessageEvent;

        private static MessageHKProClient instance;
        /// <summary>
        /// Created on first access; the constructor is private, so this property is the only way to
        /// get an instance.
        /// </summary>
        public static MessageHKProClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MessageHKProClient();
                }
                return instance;
            }
        }

        private MessageHKProClient()
        {
        }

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

        public Socket ClientSocket
        {
            get
            {
                return clientSocket;
            }
        }
        #region Public Methods

        /// <summary>
        /// Each call adds one more tick subscription and starts one more receive task. If the
        /// subscription throws, the task is not started and the error is only logged.
        /// </summary>
        public void Init()
        {
            try
            {
                ServerTimeTickManager.Instance.OnServerTimeTickEvent += new EventHandler<EargsTimeTick>(ServerTimeTickHandler);
                // Only a result of 0 is logged; any other result passes silently.
                int addResult = ServiceManager.Instance.CurrentExecutor.Execute(new MessageHKReceiveTask(this));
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

        public void ReadConfiguration()
        {
            String MethodName = "JsonAccessClient.ReadConfguration";
            try
            {
                // If the port lookup throws after the IP lookup succeeded, serverIp is updated
                // while serverPort keeps its previous value.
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
            // The task is found by name. After SetTaskName changes that name, the task is no longer
            // found here.
            if (ServiceManager.Instance.IsTaskRunning(MessageHKReceiveTask.TASK_NAME))
            {
                //ReceiveTask关闭的时候，清理ReceiveTask。
                IServiceTask taskToShutDown = ServiceManager.Instance.CurrentExecutor.GetTaskByName(MessageHKReceiveTask.TASK_NAME);
                if (taskToShutDown != null)
                {
                    taskToShutDown.CancelTask();
                }
            }
        }

        /// <summary>
        /// Socket.Connected reports the state as of the last send or receive. It can therefore stay
        /// true after the server has gone, until an I/O call notices.
        /// </summary>
        public Boolean IsSocketConnect()
        {
            if (clientSocket != null && clientSocket.Connected)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Public because the receive task raises the disconnect event through it; an event can be
        /// invoked only from inside its own class.
        /// </summary>
        public void TriggerStationDisconnectEvent(object sender, EargsClientDisconnect args)
        {
            if (OnStationDisconnectEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsClientDisconnect>(OnStationDisconnectEvent, sender, args);
        }


        /// <summary>
        /// Called by the receive task, on its thread, with one frame's payload and without the
        /// 4-byte length header. getSortMessage fills sortMsg in place, and the event key is
        /// whatever it put in sortMsg.messageKey.
        /// </summary>
        public void ReceiveEntireMessage(byte[] content)
        {
            //对socket获取的数据进行解包
            SortInfo sortMsg = new SortInfo();

            // The hex string serves only the log line below.
            string hexContent = PacketInfo.Instance.getHexString(content);

            PacketInfo.Instance.getSortMessage(content,sortMsg);
            Logger.LogInfo("rec plc info:", hexContent);
            EargsSortMessageReceived args = new EargsSortMessageReceived(sortMsg.messageKey,sortMsg);
            TriggerSortMessageReceivedEvent(this, args);
        }
        #endregion

        #region Socket Methods
        
        /// <summary>
        /// manualClosed stops the timer from reconnecting until ManualOpenSocket is called. It is
        /// set, and the field is cleared to null, in every case, whether or not a socket was
        /// connected.
        /// </summary>
        public void ManualCloseSocket()
        {
            try
            {
                manualClosed = true;
                if (IsSocketConnect())
                {
                    // The receive task holds its own reference to this socket. A Receive it is
                    // blocked in therefore fails, and the error is caught and logged in the task's
                    // catch block.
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
        /// Only clears the flag; the connection is opened by the next tick that finds the server
        /// reachable.
        /// </summary>
        public void ManualOpenSocket()
        {
            manualClosed = false;
            Logger.LogInfo("CloseWebAccessClientSocket", "【MessageClient】： Socket manually open successfully.");
        }

        /// <summary>
        /// Returns 0 when sent, 1 for a null or empty buffer, 2 when not connected and 3 when Send
        /// throws. For example, a zero-length array gives 1 and nothing is logged.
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
        /// Runs on each time tick. When the probe fails it records false and returns without
        /// touching the socket, so an unreachable server never triggers a connect attempt.
        /// </summary>
        private void ServerTimeTickHandler(object sender, EargsTimeTick e)
        {
            if (manualClosed)
            {
                return;
            }
            // isNetArrived is updated before the connect check, so the receive task sees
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
        /// The check in the tick handler runs without the lock, so it is repeated inside it to
        /// avoid replacing a socket that another tick has just connected.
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
        /// Each attempt builds a new IPv4 stream socket. serverIp must parse as an address literal
        /// after surrounding spaces are trimmed. Any failure, including a null serverIp, is caught
        /// and logged. Connect blocks until it succeeds or throws.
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
                    // The field is replaced only after the connect succeeded, so readers never get
                    // a socket that is not yet connected.
                    clientSocket = temp;
                    Logger.LogInfo(MethodName, "【MessageHKClient】： Socket connected to server --【" + this.serverIp + "】");
                    // Raised while socketLock is still held, since ConnectToServer calls DoConnect
                    // inside the lock.
                    TriggerStationConnectEvent(this, new EargsClientConnect());
                }
                else
                {
                    Logger.LogWarn(MethodName, "【MessageHKClient】： Socket connected failed.");
                }
            }
            catch (Exception e)
            {
                Logger.LogError(null, "【MessageClient】： Socket connecting exception : " + e.Message);
            }
        }
        #endregion

        #region Event Methods

            //新增信息获取事件
        private void TriggerSortMessageReceivedEvent(object sender, EargsSortMessageReceived args)
        {
            if (OnSortMessageEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsSortMessageReceived>(OnSortMessageEvent, sender, args);
        }
        private void TriggerMessageReceivedEvent(object sender, EargsMessageReceives args)
        {
            if (OnMessageEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsMessageReceives>(OnMessageEvent, sender, args);
        }


        private void TriggerStationConnectEvent(object sender, EargsClientConnect args)
        {
            if (OnStationConnectEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsClientConnect>(OnStationConnectEvent, sender, args);
        }
        #endregion
    }
}
