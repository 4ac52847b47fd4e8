/*
 * xUnit tests for traffic that arrives from the network and goes out over the radio, and for the
 * serial link's sync and framing. Each test applies settings and starts through the Gateway
 * helper. Radio feeds bytes in from the radio side, and Send sends datagrams from remote UDP
 * clients. Until then polls for a condition up to a time limit. Private state such as the relay's
 * frame number or its queues is read through Gateway.Get.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace DSTARAP.Tests
{
    /// <summary>
    /// Calls from the network to the radio, the busy and no-reply answers, and the radio link.
    /// </summary>
    public class NetworkToRadioTest
    {
        /// <summary>
        /// The first byte counts the bytes after it, including the closing 0xff: 03 then 03 01 ff
        /// is three. This send-mode report turns send mode on, and the same frame with 0x00 turns
        /// it off.
        /// </summary>
        static readonly byte[] SENDMODE = { 0x03, 0x03, 0x01, 0xff };

        /// <summary>
        /// A five-byte ack for a frame number. With status 0 it lets the relay move on; with 0x01
        /// it does not, as the relay test shows.
        /// </summary>
        static byte[] Ack(int number, byte status = 0)
        {
            return new byte[] { 0x04, 0x23, (byte)number, status, 0xff };
        }

        [Fact]
        public void NetworkCallIsRelayedToTheRadioPacedByItsAcks()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                UdpClient remote = gateway.Remote("127.0.0.2");
                FrameFromNetworkManagement relay = gateway.Form.GetFrameFromNetworkManagement();
                gateway.Radio(SENDMODE);
                Gateway.Send(remote, Gateway.NetHeader(7, 8, "JQ1ZYC A", "JA1ABC"));
                Gateway.Send(remote, Enumerable.Range(0, 5).Select(n => Gateway.NetVoice(7, 8, n, n == 4)).ToArray());

                Assert.True(gateway.Until(() => gateway.Control<Label>("lbl_status").Text.Contains("MY   : JA1ABC")));
                // Waits 300 ms. The frame number is still 0, so nothing goes past the first frame
                // before the radio acknowledges it.
                gateway.Until(() => false, 300);
                Assert.Equal(0, (int)Gateway.Get(relay, "number"));
                gateway.Radio(Ack(0, 0x01));
                Assert.Equal(0, (int)Gateway.Get(relay, "number"));
                // Each good ack releases one more frame. The header stays active through four acks
                // of the five frames, the last of which is built with its flag argument true.
                // After those acks the relay is idle and records the caller as last sent.
                for (int ack = 0; ack < 4; ack++)
                {
                    Assert.True(relay.GetHeaderActive());
                    gateway.Radio(Ack(ack));
                }
                Assert.False(relay.GetHeaderActive());
                Assert.Equal(Gateway.Bytes("JA1ABC"), relay.GetLastSendCallSign());
            }
        }
    
        [Fact]
        public void SecondCallerDuringARelayIsToldOncePerStreamThatTheRelayIsBusy()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                UdpClient first = gateway.Remote("127.0.0.2");
                UdpClient second = gateway.Remote("127.0.0.3");
                gateway.Radio(SENDMODE);
                Gateway.Send(first, Gateway.NetHeader(7, 8, "JQ1ZYC A", "JA1ABC"));
                Gateway.Send(first, Enumerable.Range(0, 10).Select(n => Gateway.NetVoice(7, 8, n)).ToArray());
                Assert.True(gateway.Until(() => gateway.Control<Label>("lbl_status").Text.Contains("MY   : JA1ABC")));
                // Sends the same header twice while the first stream is relayed. An extra half
                // second of receiving lets any further reply show, yet exactly five frames arrive.
                Gateway.Send(second, Gateway.NetHeader(9, 9, "JQ1ZYC A", "JA2DEF"), Gateway.NetHeader(9, 9, "JQ1ZYC A", "JA2DEF"));

                var frames = gateway.Receive(second, received => received.Count >= 5);
                gateway.Receive(second, received => { frames.AddRange(received); return false; }, 500);
                Assert.Equal(5, frames.Count);
                byte[] busy = frames[0];
                // Flag 0x01 at byte 15, two repeater fields at 18 and 26, the second caller at 34,
                // and Gateway.Pfcs of the frame at 54, low byte first.
                Assert.Equal(0x01, busy[15]);
                Assert.Equal("JA2UVW B", Gateway.Text(busy, 18));
                Assert.Equal("JA2UVW G", Gateway.Text(busy, 26));
                Assert.Equal("JA2DEF  ", Gateway.Text(busy, 34));
                Assert.Equal(Gateway.Pfcs(busy), busy[54] | busy[55] << 8);
            }
        }

        [Fact]
        public void RelayUnavailableHeaderIsNotAdoptedAndItsErrorWaitsForRadioSilence()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                FrameFromNetworkManagement relay = gateway.Form.GetFrameFromNetworkManagement();
                // The header's last argument makes it the relay-unavailable kind. It is addressed
                // to the gateway's own G callsign.
                byte[] header = Gateway.NetHeader(5, 6, "JA3XYZ", "JQ1ZYC G", 0x01);

                // The radio talks every 10 ms for a second, from before the header arrives and
                // from a thread of its own so that the UI thread's pumping cannot open a 0.1 s gap.
                gateway.Radio(0x03, 0x03, 0x00, 0xff);
                Gateway.Send(gateway.Remote("127.0.0.2"), header);
                Task radio = Task.Run(() =>
                {
                    DateTime end = DateTime.Now.AddSeconds(1);
                    while (DateTime.Now < end)
                    {
                        gateway.Radio(0x03, 0x03, 0x00, 0xff);
                        Thread.Sleep(10);
                    }
                });
                gateway.Until(() => radio.IsCompleted);
                // Right after the radio stops, the radio side has not been sent this header.
                Assert.NotEqual(header, gateway.RadioHeader());
                // Once the radio is silent, the header goes out unchanged, and the relay's data
                // queue ends at nine frames.
                Assert.True(gateway.Until(() => gateway.RadioHeader().SequenceEqual(header)));
                Assert.True(gateway.Until(() => ((ICollection)Gateway.Get(relay, "dataqueue")).Count == 9));
            }
        }
    
        [Fact]
        public void NoReplyWithinThreeSecondsQueuesTheErrorAndAReplyCancelsIt()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                UdpClient remote = gateway.Remote("127.0.0.2");
                foreach (bool reply in new[] { false, true })
                {
                    // Calls UR from MY on the radio, then waits for the remote to see the end
                    // frame: 27 bytes with bit 0x40 set in byte 14. The three-second wait counts
                    // from there.
                    gateway.RadioCall("JA1ABC", "JA3XYZ");
                    gateway.Receive(remote, frames => frames.Any(frame => frame.Length == 27 && (frame[14] & 0x40) != 0));
                    DateTime sent = DateTime.Now;
                    // The call header's two random bytes are what the error must carry at 12 and
                    // 13.
                    FrameFromTransceiverHeader call = (FrameFromTransceiverHeader)Gateway.Get(gateway.Form.GetFrameFromTransceiverManagement(), "header");
                    if (reply)
                    {
                        // A header from the called station addressed back to the caller counts as
                        // the reply.
                        Gateway.Send(remote, Gateway.NetHeader(1, 1, "JA3XYZ", "JA1ABC"));
                    }
                    // The no-reply error has flag 0x02 at byte 15 and the call's random bytes at
                    // 12 and 13.
                    Func<bool> error = () => gateway.RadioHeader()[15] == 0x02 && gateway.RadioHeader()[12] == call.GetRandom1() && gateway.RadioHeader()[13] == call.GetRandom2();
                    // The wait is 4 s, one more than the timeout, so the error appears only when
                    // no reply came.
                    Assert.Equal(!reply, gateway.Until(error, 4000));
                    if (!reply)
                    {
                        // The error is addressed to the caller's MY at 34 and comes 2.5 to 3.5 s
                        // after the end frame.
                        Assert.Equal("JA3XYZ  ", Gateway.Text(gateway.RadioHeader(), 34));
                        Assert.InRange((DateTime.Now - sent).TotalSeconds, 2.5, 3.5);
                        // Lets the error's relay finish, so the next round starts with the network
                        // side idle.
                        gateway.Until(() => !gateway.Form.GetFrameFromNetworkManagement().GetHeaderActive());
                    }
                }
            }
        }

        [Fact]
        public void RadioLinkSyncsAndHandsOnOnlyGoodFrames()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start(false);
                ConnectTransceiver link = gateway.Form.GetConnectTransceiver();
                FrameFromTransceiverManagement radio = gateway.Form.GetFrameFromTransceiverManagement();
                // Before the link has synced, both a send-mode report and a full header are
                // ignored.
                gateway.Radio(SENDMODE);
                gateway.Radio(Gateway.Header("JA1ABC", "JA3XYZ"));
                Assert.False(link.GetSendMode());
                Assert.False(radio.GetHeaderActive());

                // A run of 0xff bytes followed by a frame with the wrong end byte. Send mode stays
                // off because the bad frame is dropped.
                gateway.Radio(0xff, 0xff, 0xff, 0x03, 0x03, 0x01, 0x00, 0xf5);
                Assert.False(link.GetSendMode());
                // Once synced, the well-formed report turns send mode on and the 0x00 form turns
                // it off.
                gateway.Radio(SENDMODE);
                Assert.True(link.GetSendMode());
                gateway.Radio(0x03, 0x03, 0x00, 0xff);
                Assert.False(link.GetSendMode());

                ICollection voice = (ICollection)Gateway.Get(radio, "dataqueue");
                // A voice frame before any accepted header is dropped. After the header, one voice
                // frame is queued.
                gateway.Radio(Gateway.Voice(0));
                Assert.Empty(voice);
                gateway.Radio(Gateway.Header("JA1ABC", "JA3XYZ"));
                Assert.True(radio.GetHeaderActive());
                gateway.Radio(Gateway.Voice(0));
                Assert.Single(voice);

                // Three silent seconds drop the link back to sync, and after a new sync it polls
                // the radio again instead of dropping at once.
                Func<object> connect = () => Gateway.Call(link, "SerialConnect");
                Task<object> first = Task.Run(connect);
                // 6 s covers the three-second silence, and the false result is the drop back to
                // sync.
                Assert.True(gateway.Until(() => first.IsCompleted, 6000));
                Assert.False((bool)first.Result);
                gateway.Radio(0xff, 0xff, 0xff);
                Assert.True((bool)Gateway.Get(link, "connecting"));
                Task<object> second = Task.Run(connect);
                // Still running after 1.5 s, so after the new sync the call is polling the radio
                // rather than returning.
                Assert.False(gateway.Until(() => second.IsCompleted, 1500));
            }
        }

        [Fact]
        public void StartWithNoRadioShowsTheUsbErrorAndStops()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                // With no radio attached, Start fails. A message box naming USB and ending in
                // (101) appears, and the gateway goes inactive. Apply and the gateway callsign box
                // are enabled again, which the test waits for.
                gateway.Click("lbl_start_Click");
                Assert.True(gateway.Until(() => gateway.Boxes.Any(text => text.Contains("USB") && text.EndsWith("(101)"))));
                Assert.False(gateway.Form.GetActive());
                Assert.True(gateway.Until(() => gateway.Control<Button>("btn_apply").Enabled));
                Assert.True(gateway.Control<TextBox>("tb_gwcallsign").Enabled);
            }
        }
    }
}
