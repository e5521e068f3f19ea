// Stand-in for the sorting server, which commands the sorter. It listens on
// loopback and speaks the frames AlleRel's MessageProClient reads and writes: a 4-byte big-endian
// length, then that many bytes of UTF-8 JSON. It answers
//   Login       -> AckLogin   (Result "success" for the user and password it was started with, else "failed")
//   PlatScanned -> SortResult (barcode, weight, factualSlot, msg, des)
//   BusyStatus  -> BusyStatus (Result "idle", so the station may upload its pictures)
// Usage: SortServer [port [user [password]]]   (defaults: 9100 allerel allerel)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SortServer
{
    public static class Program
    {
        private static string user = "allerel";
        private static string password = "allerel";

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 9100;
            if (args.Length > 1) user = args[1];
            if (args.Length > 2) password = args[2];

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SortServer (stand-in) listening on 127.0.0.1:" + port + ", user " + user);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(Serve);
                thread.IsBackground = true;
                thread.Start(client);
            }
        }

        private static void Serve(object state)
        {
            TcpClient client = (TcpClient)state;
            string peer = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine("station connected: " + peer);
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] head = ReadExactly(stream, 4);
                        if (head == null) break;
                        int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 0));
                        byte[] body = ReadExactly(stream, length);
                        if (body == null) break;
                        string request = Encoding.UTF8.GetString(body);
                        Console.WriteLine("<- " + request);
                        string reply = Answer(JObject.Parse(request));
                        if (reply == null) continue;
                        byte[] content = Encoding.UTF8.GetBytes(reply);
                        byte[] prefix = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(content.Length));
                        stream.Write(prefix, 0, 4);
                        stream.Write(content, 0, content.Length);
                        Console.WriteLine("-> " + reply);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("station " + peer + ": " + ex.Message);
            }
            Console.WriteLine("station disconnected: " + peer);
        }

        /// <summary>The reply to one request, or null for a request the sorting server does not answer.</summary>
        private static string Answer(JObject request)
        {
            JObject reply = new JObject();
            switch ((string)request["ServiceName"])
            {
                case "Login":
                    bool ok = (string)request["UserName"] == user && (string)request["PassWord"] == password;
                    reply["ServiceName"] = "AckLogin";
                    reply["Result"] = ok ? "success" : "failed";
                    break;
                case "PlatScanned":
                    string barcode = (string)request["barcode"] ?? "";
                    int slot = 1;
                    foreach (char c in barcode) slot = (slot * 31 + c) % 48;
                    reply["ServiceName"] = "SortResult";
                    reply["barcode"] = barcode;
                    reply["weight"] = request["weight"];
                    reply["factualSlot"] = (slot + 1).ToString();
                    reply["msg"] = "成功";
                    reply["des"] = "stand-in slot " + (slot + 1);
                    break;
                case "BusyStatus":
                    reply["ServiceName"] = "BusyStatus";
                    reply["Result"] = "idle";
                    break;
                default:
                    return null;
            }
            return reply.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read < 1) return null;
                done += read;
            }
            return buffer;
        }
    }
}
