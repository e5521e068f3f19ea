/*
 * Drives the sorter controller link and the sorting server link end to end by standing up loopback
 * listeners in place of both peers, starting the bootstrap and acting as the controller on the
 * accepted socket. The first test sends binary check and pack-off frames, and checks the replies
 * written back and the events raised through the shared MessageHKProClient singleton. It then
 * checks the trigger and pack-off packets forwarded to the monitor. The second test checks that a
 * manual close survives a timer tick. Because the clients and bootstrap are process-wide
 * singletons, each test shuts them down before starting and again in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using AlleRel;
using AlleRel.Bussiness;
using AlleRel.Common.Log;
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using Xunit;

namespace AlleRel.Tests
{
    /// <summary>
    /// The sorter controller (HKRemotePort 9200) and the sorting server (ScaleClientRemotePort 9100)
    /// are loopback peers; the links connect on the first timer tick after the bootstrap starts.
    /// </summary>
    public class SorterLinkTests
    {
        /// <summary>
        /// Known is the barcode registered through sendBarcodeToPlc before the checks; Unknown is
        /// never sent, so the two check replies differ only by what the code has recorded for each
        /// barcode.
        /// </summary>
        private const string Known = "CHK000000001", Unknown = "CHK000000002";

        [Fact]
        public void ControllerFramesAreAnsweredRaisedAndForwardedToTheMonitor()
        {
            var events = new List<EargsSortMessageReceived>();
            EventHandler<EargsSortMessageReceived> handler = (s, e) => { lock (events) events.Add(e); };
            // Listeners must be started before Init, because the links connect on the first tick
            // and need a peer already listening.
            var controllerListener = new TcpListener(IPAddress.Loopback, 9200);
            var serverListener = new TcpListener(IPAddress.Loopback, 9100);
            controllerListener.Start();
            serverListener.Start();
            // Receive tasks left by an earlier Init would read the same sockets.
            MessageHKProClient.Instance.ShutDown();
            MessageProClient.Instance.ShutDown();
            // Subscribed before Init so that no event raised by the first frames can be missed.
            MessageHKProClient.Instance.OnSortMessageEvent += handler;
            TcpClient controller = null, server = null;
            try
            {
                RenbeviaBootStrap.Instance.Init();
                // Pending turns true once each link's connect is queued; the 30 s limit covers the
                // wait for the first timer tick.
                Assert.True(TestWait.Until(() => controllerListener.Pending() && serverListener.Pending(), 30000));
                controller = controllerListener.AcceptTcpClient();
                server = serverListener.AcceptTcpClient();
                NetworkStream fromController = controller.GetStream();
                // Without a read timeout, a frame that never arrives would block ReadExactly for
                // good; with it, the read throws after 10 s.
                fromController.ReadTimeout = 10000;

                PacketInfo.Instance.sendBarcodeToPlc(new SortInfo { barcodeList = Known, weight = "2.5" });
                // Discards the frame this write produces: a 7-byte header, the 12-byte barcode, 2
                // weight bytes and CRLF make 11 + 12 = 23 bytes.
                SortServerLinkTests.ReadExactly(fromController, 11 + Known.Length);

                // Check frames: one for another platform, then two for this one.
                SendFrame(fromController, CheckFrame(2, "OTHER0000001"));
                SendFrame(fromController, CheckFrame(1, Known));
                SendFrame(fromController, CheckFrame(1, Unknown));
                // Known's reply carries 0x09C4 = 2500 grams, the "2.5" weight sent above, while
                // Unknown's carries 0x03E8 = 1000 grams.
                Assert.Equal(Reply(Known, 0x09, 0xC4), SortServerLinkTests.ReadExactly(fromController, 11 + Known.Length));
                Assert.Equal(Reply(Unknown, 0x03, 0xE8), SortServerLinkTests.ReadExactly(fromController, 11 + Unknown.Length));
                // The other platform's frame still raises an event, but with an empty key and
                // barcode, so three events are expected in send order.
                Assert.True(TestWait.Until(() => { lock (events) return events.Count == 3; }));
                Assert.Equal("", events[0].MessageKey);
                Assert.Equal("", events[0].Message.barcodeList);
                Assert.Equal("barcodeCheck", events[1].MessageKey);
                Assert.Equal(Known, events[1].Message.barcodeList);
                Assert.True(events[1].Message.checkResult);
                Assert.Equal(Unknown, events[2].Message.barcodeList);

                // Pack-off frame: car 0x0102, platform 1, slot 0x0203; its header in two segments.
                byte[] packOff = new byte[] { 0x00, 0x00, 0x08, 0x01, 0x02, 0x01, 0x02, 0x03, (byte)Known.Length }
                    .Concat(Encoding.ASCII.GetBytes(Known)).ToArray();
                byte[] packOffFrame = SortServerLinkTests.Frame(packOff);
                // Splitting inside the 4-byte length prefix, with a pause between the writes,
                // checks that the receiver reassembles a prefix that arrives in pieces.
                fromController.Write(packOffFrame, 0, 2);
                System.Threading.Thread.Sleep(200);
                fromController.Write(packOffFrame, 2, packOffFrame.Length - 2);
                Assert.True(TestWait.Until(() => { lock (events) return events.Count == 4; }));
                SortInfo dropped = events[3].Message;
                Assert.Equal("PackOff", events[3].MessageKey);
                Assert.Equal(new[] { "258", "515", Known }, new[] { dropped.carID, dropped.dropSlot, dropped.barcodeList });

                // Monitor packets, as MainWindow sends them: codes H01 and L1 from App.config.
                byte[] codes = { 0x03, (byte)'H', (byte)'0', (byte)'1', 0x02, (byte)'L', (byte)'1', 0x00, 0x01 };
                PacketInfo.Instance.handleHKTriggerToMonitor(Known, 1, 1);
                // The 22-byte trigger has 20 (total minus 2) at [1] and the codes at [5..13]. Its
                // serial at [14..17] is not fixed, so only the bytes around it are compared.
                byte[] trigger = SortServerLinkTests.ReadExactly(fromController, 17 + 5);
                Assert.Equal(new byte[] { 0x00, 22 - 2, 0x01, 0x03, 0x01 }.Concat(codes), trigger.Take(14));
                Assert.Equal(new byte[] { 0x00, 0x01, 0x0D, 0x0A }, trigger.Skip(18));
                PacketInfo.Instance.handlePackoffToMonitor(dropped.barcodeList, Convert.ToInt32(dropped.carID), Convert.ToInt32(dropped.dropSlot));
                // Here 22 + 5 + 12 = 39 bytes, with 37 at [1]. The packet repeats the trigger's
                // serial, so the pack-off is tied to Known's trigger.
                byte[] forwarded = SortServerLinkTests.ReadExactly(fromController, 22 + 5 + Known.Length);
                // After the serial come slot 515 as four big-endian bytes (00 00 02 03) and car
                // 258 as two (01 02), then the barcode length 12, the barcode and CRLF.
                Assert.Equal(new byte[] { 0x00, 39 - 2, 0x01, 0x03, 0x02 }.Concat(codes)
                    .Concat(trigger.Skip(14).Take(4)).Concat(new byte[] { 0x00, 0x00, 0x02, 0x03, 0x01, 0x02, 12 })
                    .Concat(Encoding.ASCII.GetBytes(Known)).Concat(new byte[] { 0x0D, 0x0A }), forwarded);
                // The next barcode's trigger carries the next serial.
                PacketInfo.Instance.handleHKTriggerToMonitor(Unknown, 1, 1);
                Assert.NotEqual(trigger.Skip(14).Take(4), SortServerLinkTests.ReadExactly(fromController, 17 + 5).Skip(14).Take(4));
                // The binary frames go to the controller only, never onto the sorting server's JSON link.
                Assert.Equal(0, server.Available);
            }
            finally
            {
                // The handler is removed first so that shutdown activity cannot add to a list
                // another test might see.
                MessageHKProClient.Instance.OnSortMessageEvent -= handler;
                RenbeviaBootStrap.Instance.ShutDown();
                MessageHKProClient.Instance.ShutDown();
                MessageProClient.Instance.ShutDown();
                controller?.Close();
                server?.Close();
                controllerListener.Stop();
                serverListener.Stop();
                Logger.Instance.Init();
            }
        }

        [Fact]
        public void ManualCloseWhileDisconnectedKeepsBothLinksClosedOnTicks()
        {
            var controllerListener = new TcpListener(IPAddress.Loopback, 9200);
            var serverListener = new TcpListener(IPAddress.Loopback, 9100);
            controllerListener.Start();
            serverListener.Start();
            MessageHKProClient.Instance.ShutDown();
            MessageProClient.Instance.ShutDown();
            try
            {
                // Listeners are up, so a reconnect on a tick would succeed. A false result below
                // therefore shows the manual close held, not that connecting failed.
                RenbeviaBootStrap.Instance.Init();
                // Drop any link an earlier test left, then close manually while disconnected.
                MessageHKProClient.Instance.ManualCloseSocket();
                MessageProClient.Instance.ManualCloseSocket();
                MessageHKProClient.Instance.ManualOpenSocket();
                MessageProClient.Instance.ManualOpenSocket();
                MessageHKProClient.Instance.ManualCloseSocket();
                MessageProClient.Instance.ManualCloseSocket();
                // Invokes the private tick handler directly, with a null state argument, to
                // simulate one timer tick without waiting for the timer.
                typeof(ServerTimeTickManager).GetMethod("DoTriggerTimeTickEvent", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(ServerTimeTickManager.Instance, new object[] { null });
                Assert.False(MessageHKProClient.Instance.IsSocketConnect());
                Assert.False(MessageProClient.Instance.IsSocketConnect());
            }
            finally
            {
                // Reopens both links before shutdown so the manually closed state set here does
                // not carry into later tests that share these singletons.
                MessageHKProClient.Instance.ManualOpenSocket();
                MessageProClient.Instance.ManualOpenSocket();
                RenbeviaBootStrap.Instance.ShutDown();
                MessageHKProClient.Instance.ShutDown();
                MessageProClient.Instance.ShutDown();
                controllerListener.Stop();
                serverListener.Stop();
                Logger.Instance.Init();
            }
        }

        [Fact]
        public void FrameTooShortToParseIsNotASortMessage()
        {
            // Two bytes cannot reach the type byte at [2], so the parser must reject the frame
            // rather than fill the SortInfo.
            Assert.False(PacketInfo.Instance.getSortMessage(new byte[] { 0x00, 0x01 }, new SortInfo()));
        }

        /// <summary>Body as getSortMessage reads it: [2] type 02, [3] platform, [4] flag, [5] length, [6..] barcode.</summary>
        private static byte[] CheckFrame(byte platId, string barcode)
        {
            // The length byte is a cast, so barcodes here must stay within 255 ASCII characters.
            return new byte[] { 0x00, 0x00, 0x02, platId, 0x01, (byte)barcode.Length }.Concat(Encoding.ASCII.GetBytes(barcode)).ToArray();
        }

        /// <summary>The check reply: sendBarcodeToPlc's layout with type 04, the weight in grams.</summary>
        private static byte[] Reply(string barcode, byte weightHigh, byte weightLow)
        {
            // [1] holds 9 + length, which is the full 11 + length frame minus its first two bytes;
            // for Known that is 21 of 23.
            return new byte[] { 0x00, (byte)(9 + barcode.Length), 0x02, 0x01, 0x04, 0x01, (byte)barcode.Length }
                .Concat(Encoding.ASCII.GetBytes(barcode)).Concat(new byte[] { weightHigh, weightLow, 0x0D, 0x0A }).ToArray();
        }

        /// <summary>MessageHKReceiveTask's framing: a 4-byte big-endian length, then the body.</summary>
        private static void SendFrame(NetworkStream stream, byte[] body)
        {
            // Writes the 4-byte prefix and the body in one call, so these frames never arrive
            // split the way the pack-off frame does.
            stream.Write(SortServerLinkTests.Frame(body), 0, 4 + body.Length);
        }
    }
}
