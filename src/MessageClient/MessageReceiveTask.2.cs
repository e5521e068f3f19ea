/*
 * A task run by the service executor that reads length-prefixed frames from the client's socket
 * and hands each body to MessageProClient.ReceiveEntireMessage. A run first checks the client's
 * reachability flag and its connection, sleeping 2 or 5 seconds and returning if either is down.
 * Otherwise it reads a 4-byte big-endian length, rejects lengths outside 0 to 10240, and then
 * reads that many body bytes. A run ends after one message is delivered, when the peer closes,
 * when a length is out of range, or on an exception, which is logged.
 */
using AlleRel.Common.Eargs;
using AlleRel.Common.FileHandler;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.MessageEargs;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AlleRel.MessageClient
{
    /// <summary>
    /// 客户端接收任务
    /// </summary>
    public class MessageReceiveTask : ServiceTaskAdapter
    {
        /// <summary>
        /// Name under which the executor tracks this task; MessageProClient.ShutDown looks it up to
        /// cancel the task.
        /// </summary>
        public const string TASK_NAME = "ClientReceiveTask";

        private MessageProClient myStation;

        /// <summary>
        /// Starts as TASK_NAME and changes only through SetTaskName.
        /// </summary>
        private string taskName = TASK_NAME;

        /// <summary>
        /// 站台对象
        /// </summary>
        /// <param name="_station"></param>
        public MessageReceiveTask(MessageProClient _station)
        {
            // Keeps the client whose socket and reachability flag each run reads.
            myStation = _station;
        }

        /// <summary>
        /// 准备执行任务
        /// </summary>
        /// <returns>0：OK， 其他：任务取消执行</returns>
        public override int PreparedTask()
        {
            // Returning 0 lets the task proceed; there is no setup to do.
            return 0;
        }

        /// <summary>
        /// PECS接受任务
        /// </summary>
        public override void ExecuteTask()
        {
            string funcName = "JsonAccessClientReceiveTask.ExecuteTask";
            try
            {
                // Idles two seconds and returns while the tick handler reports the host
                // unreachable, so no receive is attempted on a dead network.
                if (!myStation.IsNetArrived)
                {
                    Logger.LogInfo("JsonAccessClientReceiveTask", "【MessageClient】： Net cannot arrived.");
                    Thread.Sleep(2000);
                    return;
                }
                // Idles five seconds and returns; reconnecting is left to the client's tick
                // handler.
                if (!myStation.IsSocketConnect())
                {
                    Logger.LogError("JsonAccessClientReceiveTask", "【MessageClient】： Server:Socket disconnect ，cannot receive from server.");
                    Thread.Sleep(5000);
                    return;
                }

                // Local copy of the socket. If ManualCloseSocket closes and clears the field in
                // the meantime, Receive on this closed socket throws and the error is logged
                // below.
                Socket client = myStation.ClientSocket;
                //记录当前远端的信息
                string remoteInfo = client.RemoteEndPoint.ToString();

                //读取4个字节的数据头
                Byte[] frameHeader = new Byte[MessageProClient.FRAME_LENGTH];

                //最大的帧长度
                int MAX_FRAME_LENGTH = MessageProClient.MAX_FRAME_LENGTH;
                // The body buffer is allocated at the maximum size once per run, and only the
                // first readLength bytes are copied out.
                Byte[] realContent = new Byte[MAX_FRAME_LENGTH];

                // Set only when a non-empty body has been read completely. It is never reset, so
                // one run delivers at most one message, while a zero-length frame leaves it false
                // and the loop reads the next header.
                bool isReceiveFinished = false;
                int readLength = 0;

                while (!isReceiveFinished)
                {
                    // A single Receive call can return fewer than 4 bytes; such a short read is
                    // read on until the header is whole.
                    int readSize = client.Receive(frameHeader, MessageProClient.FRAME_LENGTH, SocketFlags.None);
                    while (readSize > 0 && readSize < MessageProClient.FRAME_LENGTH)
                    {
                        int more = client.Receive(frameHeader, readSize, MessageProClient.FRAME_LENGTH - readSize, SocketFlags.None);
                        // Receive returns 0 when the peer has shut down the connection; this sets
                        // readSize to 0 so the check below treats it as a disconnect.
                        readSize = more < 1 ? 0 : readSize + more;
                    }

                    //说明对方断开连接，主动关闭连接，打印错误信息
                    if (readSize < 1)
                    {
                        // Closing makes IsSocketConnect false, so the client's next tick
                        // reconnects; the disconnect event tells subscribers that the server went
                        // away.
                        if (client != null && client.Connected)
                        {
                            Logger.LogInfo(funcName, "【MessageClient】： Server【" + remoteInfo + "】disconnect now.");
                            client.Close();
                            myStation.TriggerStationDisconnectEvent(this, new EargsClientDisconnect());
                        }
                        return;
                    }

                    // After the loop above, readSize is either 0, which was handled already, or
                    // FRAME_LENGTH.
                    if (readSize == MessageProClient.FRAME_LENGTH)
                    {
                        switch (readSize)
                        {
                            case 1:
                                int temp1 = frameHeader[0]; //ASCII 1 - 255
                                readLength = temp1;
                                break;
                            case 2:
                                Int16 temp2 = BitConverter.ToInt16(frameHeader, 0);
                                readLength = IPAddress.NetworkToHostOrder(temp2); //2^16-1 = 65535（相当于65K左右，数据体）
                                break;
                            // With a 4-byte header this case applies. For example, bytes 00 00 01
                            // 00 give 0x00010000 from BitConverter on a little-endian host, and
                            // NetworkToHostOrder turns that into 256.
                            case 4:
                                Int32 temp3 = BitConverter.ToInt32(frameHeader, 0);
                                readLength = IPAddress.NetworkToHostOrder(temp3);//超过4字节的最大的int
                                break;
                        }

                        //数据体长度超出缓冲区范围，关闭连接
                        if (readLength < 0 || readLength > MAX_FRAME_LENGTH)
                        {
                            Logger.LogError(funcName, "【MessageClient】： Server【" + remoteInfo + "】frame length out of range : " + readLength);
                            if (client != null && client.Connected)
                            {
                                client.Close();
                                myStation.TriggerStationDisconnectEvent(this, new EargsClientDisconnect());
                            }
                            return;
                        }

                        //继续把剩余的内容读完
                        int index = 0;
                        Byte[] buffer2 = new Byte[1];//缓冲区
                        readSize = 0;

                        // Reads the body one byte per Receive call until readLength bytes are
                        // stored; a zero-length body skips this loop.
                        while (index < readLength)
                        {
                            readSize = client.Receive(buffer2, 1, SocketFlags.None);
                            // The peer closed mid-body, so the partial body is dropped and the
                            // socket closed, which lets the tick handler reconnect.
                            if (readSize < 1)
                            {
                                if (client != null && client.Connected)
                                {
                                    Logger.LogInfo(funcName, "Server【" + remoteInfo + "】失去连接，主动断开连接");
                                    client.Close();
                                }
                                return;
                            }

                            realContent[index] = buffer2[0];
                            index++;

                            //判断是否顶格了，否则不能再接收了
                            if (index == readLength)
                            {
                                isReceiveFinished = true;
                            }
                        }

                    }

                    if (isReceiveFinished)//说明报文接收完毕 
                    {
                        #region 复制原始的数据体内容
                        //复制原始的数据体的内容
                        Byte[] content = new Byte[readLength];
                        // Copies into an array of exact length so the handler receives only this
                        // frame's body rather than the whole 10240-byte buffer.
                        Array.Copy(realContent, 0, content, 0, readLength);
                        #endregion

                        // Dispatched through the singleton, which is the same object Init passed
                        // in as myStation.
                        MessageProClient.Instance.ReceiveEntireMessage(content);
                    }
                }



            }
            catch (Exception ex)
            {
                // Socket errors end the run here with only a log entry; the socket is not closed.
                Logger.LogError("JsonAccessClientReceiveTask", "【MessageClient】： Receive from server error : " + ex.Message);
            }


            
        }

        /// <summary>
        /// 任务执行完毕
        /// </summary>
        /// <returns>0：清理OK， 其他：清理失败</returns>
        public override int CleanTask()
        {
            // Nothing to release, so 0 reports success.
            return 0;
        }

        /// <summary>
        /// 任务执行完毕的三厦
        /// </summary>
        /// <param name="watch">秒表</param>
        public override void TaskExecutedWatch(Stopwatch watch)
        {

        }

        /// <summary>
        /// 获得服务接口名称
        /// </summary>
        /// <returns>服务接口名称</returns>
        public override string GetTaskName()
        {
            // Returns the current name, which the executor and MessageProClient.ShutDown use to
            // find this task.
            return taskName;
        }

        /// <summary>
        /// 设置服务名称
        /// </summary>
        /// <param name="_taskName">服务名称</param>
        public override void SetTaskName(string _taskName)
        {
            this.taskName = _taskName;
        }
    }
}
