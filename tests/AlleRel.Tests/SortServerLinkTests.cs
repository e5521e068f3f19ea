/*
 * Tests the TCP link between MessageProClient and the sorting server, with a TcpListener in the
 * test acting as the server on the configured port. Start binds the listener and runs the
 * bootstrap. The client connects when a timer tick is raised, which AcceptOnTick triggers by
 * reflection on ServerTimeTickManager. Frames are a four-byte big-endian length followed by UTF-8
 * JSON: Frame builds them and ReadFrame reads them, so tests can send split or oversized frames
 * and check what the client sends. Dispose shuts the shared singletons down and closes every
 * accepted peer; the byte helper and picture expiry tests run without the link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using AlleRel.Bussiness;
using AlleRel.Common;
using AlleRel.Common.Log;
using AlleRel.FileUpload;
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlleRel.Tests
{
    /// <summary>
    /// The link to the sorting server: a listener in the test plays the server on the port App.config names.
    /// </summary>
    public class SortServerLinkTests : IDisposable
    {
        /// <summary>
        /// Null until Start runs; Dispose uses this to skip teardown for tests that never open the
        /// link.
        /// </summary>
        private TcpListener listener;
        /// <summary>
        /// Every accepted connection, all closed in Dispose.
        /// </summary>
        private readonly List<TcpClient> peers = new List<TcpClient>();

        private void Start()
        {
            // Bound before Init, so the listener is already up when a tick makes the client
            // connect.
            listener = new TcpListener(IPAddress.Loopback, ConfigHelper.GetConfigInt("ScaleClientRemotePort"));
            listener.Start();
            // A receive task left by an earlier Init would read the same socket.
            MessageProClient.Instance.ShutDown();
            RenbeviaBootStrap.Instance.Init();
        }

        public void Dispose()
        {
            if (listener == null) return;
            RenbeviaBootStrap.Instance.ShutDown();
            MessageProClient.Instance.ShutDown();
            MessageHKProClient.Instance.ShutDown();
            MessageProClient.Instance.ManualCloseSocket();
            MessageProClient.Instance.ManualOpenSocket();
            MessageProClient.Instance.IsNetArrived = false; // the next receive task waits 2 s, not 5, for a tick
            peers.ForEach(p => p.Close());
            listener.Stop();
            Logger.Instance.Init();
        }

        [Fact]
        public void LinkConnectsOnTickAndCarriesLoginAckScanAndBusyFrames()
        {
            Start();
            NetworkStream server = AcceptOnTick().GetStream();
            // A read that gets no data within 5 s throws instead of blocking the test.
            server.ReadTimeout = 5000;
            Assert.True(MessageProClient.Instance.IsSocketConnect());

            // A user name in Chinese: the length prefix counts the UTF-8 bytes the server reads.
            PacketInfo.Instance.sendUserPwd("张伟", "pw1");
            JObject login = ReadFrame(server);
            // The platform id is read from the same config the client uses, not hard-coded.
            Assert.Equal(new[] { "Login", "张伟", "pw1", ConfigHelper.GetConfigString("PlatID") },
                new[] { (string)login["ServiceName"], (string)login["UserName"], (string)login["PassWord"], (string)login["platID"] });

            var messages = new List<string>();
            // Raised on the client's receive thread, hence the lock around the list that the test
            // also reads.
            EventHandler<EargsMessageReceives> handler = (s, e) => { lock (messages) messages.Add(e.Message); };
            MessageProClient.Instance.OnMessageEvent += handler;
            try
            {
                // Sent in two pieces, with a multi-byte text, as the server's frame may arrive.
                string ack = "{\"ServiceName\":\"AckLogin\",\"Result\":\"success\",\"des\":\"登录成功\"}";
                byte[] body = Encoding.UTF8.GetBytes(ack);
                // The first write is the 4-byte header plus half the UTF-8 body, which may cut a
                // multi-byte character; the 200 ms pause makes the halves likely to arrive as
                // separate reads.
                server.Write(Frame(body), 0, 4 + body.Length / 2);
                System.Threading.Thread.Sleep(200);
                server.Write(body, body.Length / 2, body.Length - body.Length / 2);
                Assert.True(TestWait.Until(() => { lock (messages) return messages.Count > 0; }));
                // Exactly one message, whole and decoded, once both halves are in.
                lock (messages) Assert.Equal(new[] { ack }, messages);

                // A header in two segments, the next frame right behind it: both arrive, in order.
                string busy = "{\"ServiceName\":\"BusyStatus\",\"Result\":\"idle\"}";
                byte[] split = Frame(Encoding.UTF8.GetBytes(busy));
                // Two of the four header bytes, then the rest of the busy frame, then a full ack
                // frame in the same burst.
                server.Write(split, 0, 2);
                System.Threading.Thread.Sleep(200);
                server.Write(split, 2, split.Length - 2);
                server.Write(Frame(body), 0, 4 + body.Length);
                // Count > 2 waits for three messages; the order shows that frames are cut at their
                // declared lengths.
                Assert.True(TestWait.Until(() => { lock (messages) return messages.Count > 2; }));
                lock (messages) Assert.Equal(new[] { ack, busy, ack }, messages);
            }
            finally
            {
                MessageProClient.Instance.OnMessageEvent -= handler;
            }

            // The scan frame's workerNumber is expected to equal LoginEmpCode, so it is set first.
            RenbeviaParams.Instance.LoginEmpCode = "张伟"; // as LoginDialog sets it from the user name
            PacketInfo.Instance.sendBarCode("BC0001", "1.5");
            JObject scan = ReadFrame(server);
            Assert.Equal(new[] { "PlatScanned", ConfigHelper.GetConfigString("PlatID"), "BC0001", "1.5", "张伟" },
                new[] { (string)scan["ServiceName"], (string)scan["platId"], (string)scan["barcode"], (string)scan["weight"], (string)scan["workerNumber"] });

            FtpUploadProcess.Instance.CheckBusyStatus();
            // CheckBusyStatus must send a BusyStatus request over the same link.
            Assert.Equal("BusyStatus", (string)ReadFrame(server)["ServiceName"]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DroppedLinkRaisesDisconnectAndReconnectsOnLaterTick(bool oversizeFrame)
        {
            Start();
            int disconnects = 0;
            EventHandler<EargsClientDisconnect> handler = (s, e) => disconnects++;
            MessageProClient.Instance.OnStationDisconnectEvent += handler;
            try
            {
                TcpClient first = AcceptOnTick();
                if (oversizeFrame)
                {
                    // Only the header is written, declaring MAX_FRAME_LENGTH + 1 bytes; no body
                    // follows, so the client must drop the link on the header alone.
                    first.GetStream().Write(Frame(new byte[MessageProClient.MAX_FRAME_LENGTH + 1]), 0, 4);
                }
                else
                {
                    first.Close();
                }
                // Both cases must raise OnStationDisconnectEvent at least once.
                Assert.True(TestWait.Until(() => disconnects > 0));
                // A later tick must make a new connection to the same listener.
                AcceptOnTick();
                Assert.True(MessageProClient.Instance.IsSocketConnect());
            }
            finally
            {
                MessageProClient.Instance.OnStationDisconnectEvent -= handler;
            }
        }

        [Fact]
        public void WeightAndByteHelpersFollowTheScanRules()
        {
            PacketInfo p = PacketInfo.Instance;
            // ToBytes keeps the low-order bytes, big-endian: 0x12345678 with 2 gives 0x56 0x78,
            // and with 4 gives all four bytes.
            Assert.Equal(new byte[] { 0x56, 0x78 }, p.ToBytes(0x12345678, 2));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, p.ToBytes(0x12345678, 4));
            // getWeightg gives the weight times 1000 in two bytes: "1.234" → 1234 = 0x04D2, "2.01"
            // → 2010 = 0x07DA; unparsable text gives 0.
            Assert.Equal("04 D2", p.getHexString(p.getWeightg("1.234")));
            Assert.Equal("07 DA", p.getHexString(p.getWeightg("2.01")));
            Assert.Equal("00 00", p.getHexString(p.getWeightg("abc")));
            // getHexString writes uppercase pairs separated by spaces, and an empty string for no
            // bytes.
            Assert.Equal("", p.getHexString(new byte[0]));

            RenbeviaParams.Instance.stoStandWeight = 1f;
            RenbeviaParams.Instance.stoStandDiff = 0.5f;
            // Over means strictly more than stoStandDiff away from stoStandWeight: 1.75 and 0.25
            // are 0.75 away (true), 1.5 is exactly 0.5 away (false).
            Assert.Equal(new[] { true, false, true }, new[] { p.isDiffWeightOver(1.75f), p.isDiffWeightOver(1.5f), p.isDiffWeightOver(0.25f) });
        }

        [Fact]
        public void ExpiredPicturesAreRemovedAndFreshOnesKept()
        {
            string root = Path.Combine(Path.GetTempPath(), "allerel-" + Guid.NewGuid().ToString("N"));
            string picDir = Path.Combine(root, "pic") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(picDir);
            string saved = RenbeviaParams.Instance.strPicDir;
            try
            {
                string old = Path.Combine(picDir, "old.jpg"), fresh = Path.Combine(picDir, "fresh.jpg");
                File.WriteAllText(old, "x");
                File.WriteAllText(fresh, "x");
                // Backdated four days by creation time; the fresh file keeps the time it was
                // written.
                File.SetCreationTime(old, DateTime.Now.AddDays(-4));
                RenbeviaParams.Instance.strPicDir = picDir;
                typeof(ServerTimeTickManager).GetMethod("HandleDeleteImg", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(ServerTimeTickManager.Instance, new object[] { picDir });
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(fresh));
            }
            finally
            {
                // strPicDir is restored and the temp tree deleted even when an assertion fails.
                RenbeviaParams.Instance.strPicDir = saved;
                Directory.Delete(root, true);
            }
        }

        /// <summary>Raises one timer tick, as the timer does, and takes the connection MessageProClient makes on it.</summary>
        private TcpClient AcceptOnTick()
        {
            // The accept is pending before the tick, so this call takes the connection the tick
            // makes.
            var accept = listener.AcceptTcpClientAsync();
            typeof(ServerTimeTickManager).GetMethod("DoTriggerTimeTickEvent", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ServerTimeTickManager.Instance, new object[] { null });
            // No connection within 5 s fails the test rather than waiting forever.
            Assert.True(accept.Wait(5000));
            peers.Add(accept.Result);
            return accept.Result;
        }

        internal static byte[] Frame(byte[] body)
        {
            byte[] frame = new byte[4 + body.Length];
            // HostToNetworkOrder followed by GetBytes yields big-endian bytes on any host: a
            // 10-byte body gets 00 00 00 0A.
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(body.Length)).CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            return frame;
        }

        private static JObject ReadFrame(NetworkStream stream)
        {
            // The reverse of Frame: the header is turned back to host order, then exactly that
            // many bytes are parsed as UTF-8 JSON.
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ReadExactly(stream, 4), 0));
            return JObject.Parse(Encoding.UTF8.GetString(ReadExactly(stream, length)));
        }

        internal static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            // Read may return fewer bytes than asked, so this loops until count; a read of 0 means
            // the peer closed, and the assertion fails the test.
            for (int done = 0; done < count;)
            {
                int read = stream.Read(buffer, done, count - done);
                Assert.True(read > 0);
                done += read;
            }
            return buffer;
        }
    }
}
