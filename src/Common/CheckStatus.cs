/*
 * Reachability checks for an IPv4 address: one tries a TCP connect to a port within a wait limit,
 * and the other sends one ping. Both refuse anything that is not a dotted IPv4 literal according
 * to DataValid.IsIPAddr. Both replace a timeout outside 0–10000 ms with 100 ms. Both log failures
 * through Logger and answer false rather than throw.
 */
using AlleRel.Common.Log;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace AlleRel.Common
{
    public class CheckStatus
    {
        /// <summary>
        /// 判断主机的某个端口是否连通
        /// </summary>
        /// <param name="host">IP地址</param>
        /// <param name="port">端口号</param>
        /// <param name="millisecondsTimeout">延时</param>
        /// <returns></returns>
        public static bool IsHostConn(string host, int port, int millisecondsTimeout)
        {
            // Host names are refused here, so callers must resolve a name to an address first.
            if (string.IsNullOrEmpty(host) || !DataValid.IsIPAddr(host))
            {
                return false;
            }

            // Example: a timeout of 20000 or -1 becomes 100 ms, while 0 is kept and makes the wait
            // return at once.
            if (millisecondsTimeout < 0 || millisecondsTimeout > 10 * 1000)
            {
                millisecondsTimeout = 100;
            }

            // 构造TCP客户端
            using (System.Net.Sockets.TcpClient tcpC = new System.Net.Sockets.TcpClient())
            {
                // The connect is started asynchronously so the wait can bound it, and Connected is
                // read once the wait ends, so a connect still pending at the timeout gives false.
                try
                {
                    // 尝试连接主机
                    var ar = tcpC.BeginConnect(host, port, null, null);
                    // 等待 
                    ar.AsyncWaitHandle.WaitOne(millisecondsTimeout);
                    // connected 属性表示连接是否成功
                    return tcpC.Connected;
                }
                catch (Exception ex)
                {
                    Logger.LogFatal("CheckStatus.IsHostConn", "CheckStatus.IsHostConn()方法捕获致命异常:" + ex.Message);
                    return false;
                }
                finally
                {
                    // Errors from closing are swallowed so they cannot replace the result already
                    // chosen.
                    try
                    {
                        tcpC.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 判断IP地址是否能够ping通
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static bool IsIPConn(string ip, int timeout)
        {
            Ping p = null;
            PingReply reply = null;


            bool ret = false;
            if (!DataValid.IsIPAddr(ip))
            {
                return false;
            }

            if (timeout < 0 || timeout > 10 * 1000)
            {
                timeout = 100;
            }

            using (p = new Ping())
            {
                try
                {
                    // Ping.Send can throw, for example for an unusable address; the catch logs it
                    // and leaves reply null.
                    reply = p.Send(ip, timeout);
                }
                catch (Exception ePing)
                {
                    Logger.LogError(null, "PING命令异常:" + ePing.Message);
                }
                finally
                {
                    // Only a Success status counts, so a timeout or an unreachable reply gives
                    // false, just as an exception does.
                    if (reply != null && reply.Status == IPStatus.Success)
                    { ret = true; }
                    else
                    { ret = false; }

                    p.Dispose();
                }
            }


            return ret;
        }
    }
}
