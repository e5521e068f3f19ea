/*
 * Probes network reachability of an IP address, either by attempting a TCP connect to one port or
 * by sending an ICMP ping. Both methods reject input that DataValid.IsIPAddr does not accept
 * before touching the network. Both clamp an out-of-range timeout to 100 ms. Both turn exceptions
 * into a false result plus a log entry, so callers only ever see true or false.
 */
using AlleRel.Common.Log;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;



/// <summary>
/// 用于检查监听状态
/// </summary>
namespace AlleRel.Common
{
    /// <summary>
    /// 检测系统状态类
    /// </summary>
    public class CheckStatus
    {
        /// <summary>
        /// 判断主机是否可连通
        /// </summary>
        /// <param name="host"></param>
        /// <param name="millisecondsTimeout">超时时间</param>
        /// <returns></returns>
        public static bool IsHostConn(string host, Int32 port, Int32 millisecondsTimeout)
        {

            if (string.IsNullOrEmpty(host) || !DataValid.IsIPAddr(host))
            {
                // Host names are rejected here, so only addresses accepted by DataValid.IsIPAddr
                // are probed.
                return false;
            }

            //超时时间检测
            if (millisecondsTimeout < 0 || millisecondsTimeout > 10000)
            {
                // Any timeout below 0 or above 10000 ms becomes 100 ms; for example, 20000 becomes
                // 100, and 5000 is kept.
                millisecondsTimeout = 100;
            }

            //TcpClient
            using (TcpClient tcpClient = new TcpClient())
            {
                try
                {
                    IAsyncResult Result = tcpClient.BeginConnect(
                    host, port, null, null
                 );
                    // The wait ends after at most the timeout, and the result comes from Connected
                    // at that moment. A connect still in progress when the wait ends therefore
                    // counts as unreachable.
                    Result.AsyncWaitHandle.WaitOne(millisecondsTimeout);//设置连接超时时间
                    return tcpClient.Connected;
                }
                catch (Exception ex)
                {
                    // Connect failures are logged as fatal and reported as unreachable rather than
                    // rethrown.
                    Logger.LogFatal("CheckStatus.IsHostConn", "CheckStatus.IsHostConn()方法捕获致命异常:" + ex.Message);
                    return false;
                }
                finally
                {
                    try
                    {
                        tcpClient.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 判断IP地址是否可连通
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static bool IsIPConn(string ip, Int32 timeout)
        {


            //初始化声明
            System.Net.NetworkInformation.Ping p = null;

            // Stays null when Send throws, which the finally block treats as failure.
            PingReply pr = null;

            bool ret = false;

            //判断是否是IP
            if (!DataValid.IsIPAddr(ip))
            {
                return false;
            }

            //超时时间检测
            if (timeout < 0 || timeout > 10000)
            {
                timeout = 100;
            }

            using (p = new Ping())
            {
                try
                {

                    try
                    {
                        pr = p.Send(ip, timeout);
                    }
                    catch (Exception ex)
                    {
                        // Ping errors are only logged; the finally block below then sees pr as
                        // null and returns false.
                        Logger.LogError(null, "PING命令异常:" + ex.Message);
                    }
                }

                finally
                {
                    // Only an explicit Success reply counts. Timeouts, unreachable hosts and every
                    // other status give false.
                    if (pr != null && pr.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                    //释放资源
                    p.Dispose();
                }
            }

            return ret;
        }





    }
}
