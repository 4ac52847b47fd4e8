/*
 * xUnit tests for calls that start on the radio. The gateway asks the management server where the
 * UR callsign is, then either sends the call to that gateway over UDP or returns an error header
 * toward the radio. Remote gateways are UDP clients from gateway.Remote, and RadioCall sends a
 * UR/MY header and voice frames from the radio side. The tests check the frames' byte layout, the
 * allowed list, gateway types 1 and 2, and a server reply that must be ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace DSTARAP.Tests
{
    /// <summary>
    /// Calls from the radio, routed through the management server stand-in to remote gateways.
    /// </summary>
    public class RadioToNetworkTest
    {
        /// <summary>
        /// 0x44 &amp; 0x40 is 0x40, so frame 4 with the end bit counts as the end.
        /// </summary>
        static bool Ended(List<byte[]> frames)
        {
            return frames.Any(frame => frame.Length == 27 && (frame[14] & 0x40) != 0);
        }

        [Fact]
        public void CallToAKnownUrReachesItsGateway()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                UdpClient remote = gateway.Remote("127.0.0.2");
                gateway.RadioCall("JA1ABC", "JA3XYZ");

                List<byte[]> frames = gateway.Receive(remote, Ended);
                List<byte[]> headers = frames.Where(frame => frame.Length == 56).ToList();
                // The 56-byte header is sent five times.
                Assert.Equal(5, headers.Count);
                byte[] header = headers[0];
                // Header layout: DSVT at byte 0 and stream bytes at 12. Four 8-character callsigns
                // sit at 18, 26, 34 and 42: repeater, its G gateway, UR and MY. The checksum is at
                // 54, low byte first.
                Assert.Equal("DSVT", Gateway.Text(header, 0).Substring(0, 4));
                Assert.Equal("JA1XYZ A", Gateway.Text(header, 18));
                Assert.Equal("JA1XYZ G", Gateway.Text(header, 26));
                Assert.Equal("JA1ABC  ", Gateway.Text(header, 34));
                Assert.Equal("JA3XYZ  ", Gateway.Text(header, 42));
                Assert.Equal(Gateway.Pfcs(header), header[54] | header[55] << 8);
                List<byte[]> voice = frames.Where(frame => frame.Length == 27).ToList();
                // Frame numbers run 0 to 3, then 4 with the end bit, which gives 0x44. Every voice
                // frame carries the header's byte 12.
                Assert.Equal(new byte[] { 0, 1, 2, 3, 0x44 }, voice.Select(frame => frame[14]));
                Assert.All(voice, frame => Assert.Equal(header[12], frame[12]));
                Assert.Equal(0x11, voice[1][15]);
                Assert.Contains("UR   : JA1ABC", gateway.Control<Label>("lbl_status").Text);
            }
        }
    
        [Fact]
        public void AreaCqGoesToTheRepeatersGatewayAsCqcqcq()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                UdpClient remote = gateway.Remote("127.0.0.3");
                // A slash followed by seven characters is an area CQ. The last character moves to
                // the eighth place with a space before it, giving the repeater field. The call
                // goes to that repeater's gateway with UR set to CQCQCQ.
                gateway.RadioCall("/JA2UVWB", "JA3XYZ");

                byte[] header = gateway.Receive(remote, Ended).First();
                Assert.Equal("JA2UVW B", Gateway.Text(header, 18));
                Assert.Equal("JA2UVW G", Gateway.Text(header, 26));
                Assert.Equal("CQCQCQ  ", Gateway.Text(header, 34));
            }
        }

        /// <summary>
        /// Waits for the error header that a failed call queues back toward the radio: addressed
        /// to the caller, with the call's stream ID.
        /// </summary>
        static void AssertErrorToRadio(Gateway gateway, string my)
        {
            // MY is compared at byte 34 as padded bytes, because the error goes back to the
            // caller. The stream bytes come from the radio side's private header.
            Assert.True(gateway.Until(() => Gateway.Text(gateway.RadioHeader(), 34) == Gateway.Bytes(my).Aggregate("", (text, b) => text + (char)b)));
            byte[] error = gateway.RadioHeader();
            Assert.Equal(0x01, error[15]);
            FrameFromTransceiverHeader call = (FrameFromTransceiverHeader)Gateway.Get(gateway.Form.GetFrameFromTransceiverManagement(), "header");
            Assert.Equal(new[] { call.GetRandom1(), call.GetRandom2() }, error.Skip(12).Take(2));
        }

        [Fact]
        public void UnknownUrReachesNoGatewayAndTheErrorGoesBackToTheRadio()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                UdpClient[] remotes = { gateway.Remote("127.0.0.2"), gateway.Remote("127.0.0.3") };
                gateway.RadioCall("JA9NOP", "JA3XYZ");

                AssertErrorToRadio(gateway, "JA3XYZ");
                // Neither remote received anything, and the radio side dropped the call header.
                Assert.All(remotes, remote => Assert.Equal(0, remote.Available));
                Assert.False(gateway.Form.GetFrameFromTransceiverManagement().GetHeaderActive());
            }
        }

        [Fact]
        public void MyOutsideTheAllowedListIsRefusedBeforeTheServerIsAsked()
        {
            using (Gateway gateway = new Gateway())
            {
                // Only the UR callsign is on the allowed list, so the caller's MY is refused. The
                // header is not taken, no inquiry is queued within 300 ms, and MY is not recorded.
                gateway.Control<RadioButton>("rb_allowedcallsign_enabled").Checked = true;
                gateway.Control<TextBox>("tb_allowedcallsign").Text = "JA1ABC";
                gateway.Click("btn_add_Click");
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                gateway.Radio(Gateway.Header("JA1ABC", "JA3XYZ"));

                Assert.False(gateway.Form.GetFrameFromTransceiverManagement().GetHeaderActive());
                gateway.Until(() => false, 300);
                Assert.Empty((System.Collections.ICollection)Gateway.Get(gateway.Form.GetServerInquiryManagement(), "inquirylist"));
                Assert.False(gateway.Form.GetTransceiverCallsignManagement().Check(Gateway.Bytes("JA3XYZ")));
            }
        }

        [Fact]
        public void LogOfATypeOneCallReachesTheServerWhenTheGatewayStops()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                gateway.Receive(gateway.Remote("127.0.0.2"), Ended, 0);
                gateway.RadioCall("JA1ABC", "JA3XYZ");
                // The server's answer stores the UR's gateway address. The call's log record is
                // held until the gateway stops, then reaches the server as MY/UR, each padded to
                // eight characters.
                Assert.True(gateway.Until(() => gateway.Form.GetGateWayDataManagement().GetAddress(Gateway.Bytes("JA1ABC")) != null));
                gateway.Until(() => !gateway.Form.GetFrameFromTransceiverManagement().GetHeaderActive());
                Assert.Empty(gateway.Server.GetLogRecords());

                gateway.Form.SetActive(false);
                Assert.True(gateway.Until(() => gateway.Server.GetLogRecords().Contains("JA3XYZ  /JA1ABC  ")));
            }
        }

        [Fact]
        public void TypeTwoGatewayAskedToRegisterEndsInTheErrorPath()
        {
            using (Gateway gateway = new Gateway())
            {
                // For this type 2 gateway callsign the call fails. GetGWRegistNeed turns true and
                // no address is stored.
                gateway.Apply("127.0.0.1", "JQ1ZYC A", 2);
                gateway.Start();
                gateway.RadioCall("JA1ABC", "JA3XYZ");

                AssertErrorToRadio(gateway, "JA3XYZ");
                Assert.True(gateway.Form.GetGWRegistNeed());
                Assert.Null(gateway.Form.GetGateWayDataManagement().GetAddress(Gateway.Bytes("JA1ABC")));
            }
        }

        [Fact]
        public void TypeTwoGatewayRegisteredBeforehandReachesTheUrsGateway()
        {
            using (Gateway gateway = new Gateway())
            {
                // Differs from the previous test only in the gateway callsign. Here the call goes
                // through and no registration is asked for.
                gateway.Apply("127.0.0.1", "JQ1ZYD A", 2);
                gateway.Start();
                UdpClient remote = gateway.Remote("127.0.0.2");
                gateway.RadioCall("JA1ABC", "JA3XYZ");

                List<byte[]> frames = gateway.Receive(remote, Ended);
                Assert.Equal("JA1ABC  ", Gateway.Text(frames.First(frame => frame.Length == 56), 34));
                Assert.Equal(new byte[] { 0, 1, 2, 3, 0x44 }, frames.Where(frame => frame.Length == 27).Select(frame => frame[14]));
                Assert.False(gateway.Form.GetGWRegistNeed());
            }
        }

        [Fact]
        public void UnprintableCallsignIsAnsweredWithOneErrorAndNoInquiry()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                UdpClient remote = gateway.Remote("127.0.0.2");
                // UR holds a control character. One error goes back to the radio and nothing else
                // follows.
                gateway.RadioCall("JA1A\u0001C", "JA3XYZ");

                AssertErrorToRadio(gateway, "JA3XYZ");
                gateway.Until(() => false, 200);
                // GetLastRecv is read at 200 ms and again 1.5 s later and does not change. No
                // inquiry is queued and the remote gets nothing.
                long first = gateway.Form.GetFrameFromNetworkManagement().GetLastRecv();
                gateway.Until(() => false, 1500);
                Assert.Equal(first, gateway.Form.GetFrameFromNetworkManagement().GetLastRecv());
                Assert.Empty((System.Collections.ICollection)Gateway.Get(gateway.Form.GetServerInquiryManagement(), "inquirylist"));
                Assert.Equal(0, remote.Available);
            }
        }

        [Fact]
        public void TypeOneGatewayThatTheServerRefusesEndsInTheErrorPath()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JA1ZZZ A");
                gateway.Start();
                gateway.RadioCall("JA1ABC", "JA3XYZ");

                AssertErrorToRadio(gateway, "JA3XYZ");
                // After the refusal, MY is not kept as a transceiver callsign.
                Assert.False(gateway.Form.GetTransceiverCallsignManagement().Check(Gateway.Bytes("JA3XYZ")));
            }
        }

        [Fact]
        public void ReplyWithAnUnknownCommandIdChangesNothing()
        {
            using (Gateway gateway = new Gateway())
            {
                gateway.Apply("127.0.0.1", "JQ1ZYC A");
                gateway.Start();
                ServerInquiryManagement inquiries = gateway.Form.GetServerInquiryManagement();
                // An inquiry for an unknown callsign with the numbers 1 and 2 ends with result 2.
                Assert.True(inquiries.SendToDSTARCallSignInquiry(Gateway.Bytes("JA9NOP"), false, 1, 2));
                Assert.True(gateway.Until(() => inquiries.GetResult(1, 2) == 2));

                byte[] reply = new byte[40];
                // Bytes 0 and 1 hold 3 and 4, not the numbers asked with. The callsign is at 8,
                // the gateway and repeater fields at 16, and an IPv4 address at 32.
                reply[0] = 3;
                reply[1] = 4;
                reply[2] = 0x80;
                reply[4] = 0x02;
                Gateway.Bytes("JA9NOP").CopyTo(reply, 8);
                Gateway.Bytes("JA1XYZ GJA1XYZ A").CopyTo(reply, 16);
                new byte[] { 127, 0, 0, 2 }.CopyTo(reply, 32);
                // Sent to the local port of the inquiry socket, so it arrives where server replies
                // arrive.
                int port = ((System.Net.IPEndPoint)((UdpClient)Gateway.Get(inquiries, "SocketMS")).Client.LocalEndPoint).Port;
                using (UdpClient server = new UdpClient())
                {
                    server.Send(reply, reply.Length, "127.0.0.1", port);
                }
                gateway.Until(() => false, 300);
                // After 300 ms no address is stored for the callsign and the earlier result is
                // unchanged.
                Assert.Null(gateway.Form.GetGateWayDataManagement().GetAddress(Gateway.Bytes("JA9NOP")));
                Assert.Equal(2, inquiries.GetResult(1, 2));
            }
        }
    }
}
