/*
 * Runs the receiving side of MessageProClient. Each ExecuteTask call reads at most one
 * length-prefixed frame from the client's socket and hands its payload to ReceiveEntireMessage. A
 * frame is a FRAME_LENGTH-byte big-endian length followed by that many bytes, at most
 * MAX_FRAME_LENGTH. While the network is unreachable or the socket is down, a call sleeps and
 * returns. On end of stream or a bad length it closes the socket and returns, and the client's
 * tick handler reconnects. The payload goes to MessageProClient.Instance, the same object as
 * myStation when Init starts the task.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using AlleRel.Common;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.MessageEargs;


namespace AlleRel.MessageClient
{
    /// <summary>
    /// Server端Socket接受Client端Socket所发送的信息的线程 包括client的ip地址和端口等
    /// </summary>

    public class MessageReceiveTask : ServiceTaskAdapter
    {
        /// <summary>
        /// ShutDown finds the task by this name; GetTaskName reports it until SetTaskName replaces
        /// it.
        /// </summary>
        public const string TASK_NAME = "ClientReceiveTask";

        /// <summary>
        /// The client whose reachability flag, socket and disconnect event this task uses.
        /// </summary>
        private MessageProClient myStation;

        private String taskName = TASK_NAME;

        public MessageReceiveTask(MessageProClient _station)
        {
            myStation = _station;
        }

        public override int PreparedTask()
        {
            return 0;
        }
        /// <summary>
        /// 线程任务函数
        /// </summary>
        /// 
        public override void ExecuteTask()
        {
            String methodName = "JsonAccessClientReceiveTask.ExecuteTask";

            try
            {
                //如果网络物理不能连通，则不执行当前任务。
                if (!myStation.IsNetArrived)
                {
                    Logger.LogInfo("JsonAccessClientReceiveTask", "【MessageClient】： Net cannot arrived.");
                    // The pause keeps repeated calls from spinning while the server is
                    // unreachable.
                    Thread.Sleep(2000);
                    return;
                }

                //如果Socket没有连接，则不执行当前任务。
                if (!myStation.IsSocketConnect())
                {
                    Logger.LogError("JsonAccessClientReceiveTask", "【MessageClient】： Server:Socket disconnect ，cannot receive from server.");
                    // A longer pause, giving the tick handler time to reconnect.
                    Thread.Sleep(5000);
                    return;
                }
                //获得socket对象
                System.Net.Sockets.Socket clientSocket = myStation.ClientSocket;
                //远程ip地址
                String remoteIpAddress = clientSocket.RemoteEndPoint.ToString();

                // Both buffers are allocated per call; the header buffer follows FRAME_LENGTH and
                // contentBuffer holds the largest allowed payload.
                byte[] contentLengthBuffer = new byte[MessageProClient.FRAME_LENGTH];//长度域本身占用字节数
                byte[] contentBuffer = new byte[MessageProClient.MAX_FRAME_LENGTH];//数据域用来存储客户端发送过来的数据的定长度数组
                // Becomes true only once a non-empty frame has been read completely.
                bool endWhile = false;
                // Keeps its value across turns of the loop; it is set only after a full header.
                int frameLength = 0;



                //循环获取字节数据，存储在数据域中
                while (!endWhile)
                {
                    // A return of 0 means the server closed the stream.
                    int recv = clientSocket.Receive(contentLengthBuffer, MessageProClient.FRAME_LENGTH, SocketFlags.None);
                    // A header split across segments is read on until its 4 bytes are in.
                    while (recv > 0 && recv < MessageProClient.FRAME_LENGTH)
                    {
                        int more = clientSocket.Receive(contentLengthBuffer, recv, MessageProClient.FRAME_LENGTH - recv, SocketFlags.None);
                        // Any zero return here sets recv to 0, so a header cut off after 3 bytes
                        // is handled as a disconnect.
                        recv = more < 1 ? 0 : recv + more;
                    }
                    //SCK断开时进入下列处理过程：
                    if (recv < 1)
                    {
                        // A socket already closed elsewhere is not closed again and no event is
                        // raised.
                        if (clientSocket != null && clientSocket.Connected)
                        {
                            Logger.LogInfo(methodName, "【MessageClient】： Server【" + remoteIpAddress + "】disconnect now.");
                            clientSocket.Close();
                            myStation.TriggerStationDisconnectEvent(this, new EargsClientDisconnect());
                        }
                        return;
                    }
                    //用4个字节表示一个整数
                    if (recv == MessageProClient.FRAME_LENGTH)
                    {
                        // Big-endian length: bytes 00 00 00 0A give 10.
                        frameLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(contentLengthBuffer, 0));
                    }
                    //长度域超出数据域容量时，数据流已无法继续解析，断开连接等待重连
                    if (frameLength < 0 || frameLength > MessageProClient.MAX_FRAME_LENGTH)
                    {
                        if (clientSocket != null && clientSocket.Connected)
                        {
                            // A header of 00 00 28 01 gives 10241 and FF FF FF FF gives -1, and
                            // both are refused. A header of 00 00 28 00, giving 10240, still
                            // passes.
                            Logger.LogError(methodName, "【MessageClient】： Server【" + remoteIpAddress + "】invalid frame length : " + frameLength);
                            clientSocket.Close();
                            myStation.TriggerStationDisconnectEvent(this, new EargsClientDisconnect());
                        }
                        return;
                    }

                    // For a zero length the loop below is skipped and endWhile stays false, so the
                    // next header is read and empty frames are dropped.
                    int contentLength = 0;
                    byte[] tmp = new byte[1];
                    recv = 0;
                    while (contentLength < frameLength)
                    {
                        // One byte per call, so no bytes of the next frame are read into this one.
                        // Each store index stays below frameLength and thus within contentBuffer.
                        recv = clientSocket.Receive(tmp, 1, SocketFlags.None);
                        if (recv < 1)
                        {
                            // Ending inside a payload closes the socket without raising the
                            // disconnect event.
                            if (clientSocket != null && clientSocket.Connected)
                            {
                                Logger.LogInfo(methodName, "Server【" + remoteIpAddress + "】失去连接，主动断开连接");
                                clientSocket.Close();
                            }
                            return;
                        }
                        //存储每次接受的字节数据
                        contentBuffer[contentLength] = tmp[0];
                        contentLength = contentLength + 1;
                        if (contentLength == frameLength)
                        {
                            endWhile = true;
                        }
                    }
                }
                //如果成功获得一帧数据
                if (endWhile)
                {
                    // Exactly frameLength bytes are copied, so the rest of the 10240-byte buffer
                    // never reaches ReceiveEntireMessage.
                    byte[]  realContent = new byte[frameLength];
                    Array.Copy(contentBuffer, 0, realContent, 0, frameLength);


                    //这里调用的方法是已经确认解包之后的实际数据域的对象信息，然后事件触发分发
                    MessageProClient.Instance.ReceiveEntireMessage(realContent);

                }

            }

            catch (Exception e)
            {
                // A socket closed by ManualCloseSocket during a blocking Receive ends here;
                // nothing is closed and no event is raised.
                Logger.LogError("JsonAccessClientReceiveTask", "【MessageClient】： Receive from server error : " + e.Message);
            }



        }

        public override int CleanTask()
        {
            return 0;
        }

        public override void TaskExecutedWatch(Stopwatch watch)
        {
        }

        public override String GetTaskName()
        {
            return taskName;
        }


        public override void SetTaskName(String _taskName)
        {
            taskName = _taskName;
        }
    }
}
