/*
 * Keeps one shared client holding a server IP and port, an optional TCP socket to that server, and
 * events for connect, disconnect and received messages. ReadConfiguration loads the address from
 * config. The timer tick handler checks reachability, records it in IsNetArrived and, unless
 * closing was requested manually, reconnects when the socket is down. Connection attempts go
 * through a lock and raise a connect event on success. Received bytes are decoded and republished
 * as message events, and ShutDown cancels the upload task by its name.
 */
using AlleRel.Common;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.MessageEargs;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AlleRel.Common.Config;
using System.Configuration;
using AlleRel.Transaction.Impl;
using AlleRel.Database.Beans;

namespace AlleRel.HttpClient
{
	public class HttpProClient
	{
		public event EventHandler<EargsClientConnect> OnStationConnectEvent;
		
		public event EventHandler<EargsClientDisconnect> OnStationDisconnectEvent;

		public event EventHandler<EargsMessageReceives> OnMessageEvent;

		private static HttpProClient instance;

		/// <summary>
		/// Created on first access; later accesses return the same object.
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

		public const int MAX_FRAME_LENGTH = 10 * 1024;
		public const int FRAME_LENGTH = 12;
		/// <summary>
		/// Key attached to every message event raised by ReceiveEntireMessage.
		/// </summary>
		public const string MESSAGE_KEY = "ScaleWeight";

		private string serverIp;
		private int serverPort;

		// 不同扫描设备的连接Key
		private string serverKey = "Scale";

		/// <summary>
		/// Config keys are serverKey plus these suffixes, so with the default prefix
		/// ReadConfiguration reads ScaleClientRemoteIp and ScaleClientRemotePort.
		/// </summary>
		private const string CLIENT_REMOTE_IP_KEY = "ClientRemoteIp";
		private const string CLIENT_REMOTE_PORT_KEY = "ClientRemotePort";
        

      /// <summary>
      /// Makes the connected check and the connect in ConnectToServer one step, so two callers
      /// cannot both open a socket.
      /// </summary>
      private object socketLock = new object();
      /// <summary>
      /// Updated by each tick from the reachability probe; while the probe fails, the tick returns
      /// before any connect attempt.
      /// </summary>
      private bool isNetArrived = false;
      

      private Socket clientSocket;
      public Socket ClientSocket
      {
         get
         {
            return clientSocket;
         }
      }

      /// <summary>
      /// Set by ManualCloseSocket and cleared by ManualOpenSocket; while it is set, the tick
      /// handler returns at once, so no reconnect happens.
      /// </summary>
      private bool manualClosed = false;

      private HttpProClient()
      {
      }

      public string ServerIp
      {
         set
         {
            serverIp = value;
         }
         get
         {
            return serverIp;
         }
      }
      public int ServerPort
      {
         set
         {
            serverPort = value;
         }
         get
         {
            return serverPort;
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
      public void Init()
      {

      }

      public void ReadConfiguration()
      {
         string logMethodName = "JsonAccessClient.ReadConfguration";
         try
         {
            // If either read throws, the error is logged and the fields not yet assigned keep
            // their earlier values.
            serverIp = ConfigHelper.GetConfigString(serverKey + CLIENT_REMOTE_IP_KEY);
            serverPort = ConfigHelper.GetConfigInt(serverKey + CLIENT_REMOTE_PORT_KEY);
         }
         catch (Exception ex)
         {
            Logger.LogError(logMethodName, "【HttpClient】： Read Configuration Failed : Exception : " + ex.Message);
         }
      }

      /// <summary>
      /// 关闭服务
      /// </summary>
      public void ShutDown()
      {
         // The upload task is cancelled only when the service manager reports it running under
         // TASK_NAME; the socket is not touched here.
         if (ServiceManager.Instance.IsTaskRunning(HttPostTask.TASK_NAME))
         {
            IServiceTask task = ServiceManager.Instance.CurrentExecutor.GetTaskByName(HttPostTask.TASK_NAME);
            if (task != null)
            {
               task.CancelTask();
            }
         }
      }


      public bool IsSocketConnect()
      {
         return clientSocket != null && clientSocket.Connected;
      }

      /// <summary>
      /// 触发连接关闭事件
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="args"></param>
      public void TriggerStationDisconnectEvent(object sender, EargsClientDisconnect args)
      {
         if (OnStationDisconnectEvent != null)
         {
            EventHandlerTrigger.TriggerEvent<EargsClientDisconnect>(OnStationDisconnectEvent, sender, args);
         }
      }

      /// <summary>
      /// 接收到完整的信息
      /// </summary>
      public void ReceiveEntireMessage(byte[] realContent)
      {
         // Encoding.Default uses the system's default code page, so the same bytes can decode
         // differently on machines with other settings.
         string messageContent = Encoding.Default.GetString(realContent);
         Logger.LogDebug("ReceiveEntireFrame", "【MessageContent】： " + messageContent);
         EargsMessageReceives msgArgs = new EargsMessageReceives(MESSAGE_KEY, messageContent);
         this.TriggerMessageReceivedEvent(this, msgArgs);
      }

      /// <summary>
      /// 人为主动关闭Socket
      /// </summary>
      public void ManualCloseSocket()
      {
         try
         {
            // The flag is set whether or not a connected socket existed. clientSocket is nulled
            // in finally either way.
            manualClosed = true;
            if (IsSocketConnect())
            {
               clientSocket.Close();
               Logger.LogInfo("CloseWebAccessClientHttp", "【HttpClient】： HttpClient manually closed successfully.");
            }
         }
         catch (Exception ex)
         {
            Logger.LogError("CloseWebAccessClientHttp", "【HttpClient】： HttpClient manually closed error : " + ex.Message);
         }
         finally
         {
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

      private void ServerTimeTickHandler(object sender, EargsTimeTick e)
      {
         if (manualClosed)
         {
            return;
         }

         // The reachability probe runs before the socket check with a 1000 timeout; an unreachable
         // host marks the net as absent and skips reconnecting.
         if (CheckStatus.IsIPConn(serverIp, 1000))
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
            Logger.LogWarn("ServerTimeTickHandler", "【HttpClient】：Server lost connection, try to reconnect.");
            ConnectToServer();
         }
      }

      private void ConnectToServer()
      {
         lock (socketLock)
         {
            // Checked again under the lock, because another caller may have connected since the
            // tick's unlocked check.
            if (IsSocketConnect())
            {
               return;
            }
            DoConnect();
         }
      }

      private void DoConnect()
      {
         string logMethodName = "DoConnect";
         try
         {
            Socket tempSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // IPAddress.Parse accepts only a literal address, so a host name or empty config value
            // throws; like a refused connection, that is logged and clientSocket stays unchanged.
            IPEndPoint txIpPoint = new IPEndPoint(IPAddress.Parse(serverIp.Trim()), serverPort);
            // Connect blocks the caller, including the tick handler, until the attempt succeeds or
            // fails.
            tempSocket.Connect(txIpPoint);

            if (tempSocket.Connected)
            {
               // Only a connected socket is published, so IsSocketConnect stays false after a
               // failed attempt and a later tick tries again.
               clientSocket = tempSocket;

               Logger.LogInfo(logMethodName, "【HttpClient】： Socket connected to server --【" + serverIp + "】");

               //发送Socket连接成功事件
               TriggerStationConnectEvent(this, new EargsClientConnect());

            }
            else
            {
               Logger.LogWarn(logMethodName, "【HttpClient】： Socket connected failed.");
            }
         }
         catch (Exception ex)
         {
            Logger.LogError(null, "【HttpClient】： Socket connecting exception : " + ex.Message);
         }
      }

      //触发消息接收事件
      private void TriggerMessageReceivedEvent(object sender, EargsMessageReceives args)
      {
         if (OnMessageEvent != null)
         {
            EventHandlerTrigger.TriggerEvent<EargsMessageReceives>(OnMessageEvent, sender, args);
         }
      }

      private void TriggerStationConnectEvent(object sender, EargsClientConnect args)
      {
         if (OnStationConnectEvent != null)
         {
            EventHandlerTrigger.TriggerEvent<EargsClientConnect>(OnStationConnectEvent, sender, args);
         }
      }
   }
}
