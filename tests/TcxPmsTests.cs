/*
 * Runs the TCXPMS protocol with the service listening on port_pms and a fake PMS connecting in.
 * Each STX/ETX record from the PMS is answered with one control character, ACK or NAK, which
 * h.Send returns concatenated. Records from the service are preceded by ENQ and wait for an ACK.
 * The 3CXPMSIP parameter, changed through raised events, decides which client addresses may
 * connect, and a newer accepted connection replaces the older one.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The TCXPMS protocol, the service listening on port_pms with a fake PMS connecting
    /// </summary>
    public class TcxPmsTests
    {
        const string ENQ = "\u0005", ACK = "\u0006", NAK = "\u0015";

        [Fact]
        public void EnquiryAndCheckInAreAcknowledged()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                // The ENQ handshake is answered by a single ACK.
                h.Pms.Send(ENQ);
                h.Pms.WaitFor(ACK);
                // Check-in status 1 for room 101; the last name becomes the room number.
                Assert.Equal(ACK, h.Send("CHK1   101"));
                Harness.AssertSaved("101:@FirstName=;101:@LastName=101;101:@Internal=false;101:@CurrentProfile=Available");
            }
        }

        /// <summary>
        /// Frames are split on ";" and each must be acknowledged. A NAM record holds "Last,First"
        /// padded before the room. NAM1 on 101 leaves the names blank and NAM3 changes nothing.
        /// NAM4 moves the guest from 103 to 101 with the new name, unless both rooms are the same.
        /// </summary>
        [Theory]
        [InlineData("CHK1   103;CHK0   103", "103:@FirstName=;103:@LastName=;103:@Internal=true")]
        [InlineData("DND1   101", "101:@UserStatus=LoggedOn;101:@CurrentProfile=Away")]
        [InlineData("MW 1   103;MW 0   103", "103:VoiceMailBox/@New=0;103:VoiceMailBox/@Total=3")]
        [InlineData("NAM1Doe,Jane                103", "103:@FirstName=Jane;103:@LastName=Doe")]
        [InlineData("NAM2Doe                     103", "103:@FirstName=;103:@LastName=Doe")]
        [InlineData("NAM1Doe,Jane                101", "101:@FirstName=;101:@LastName=")]
        [InlineData("NAM3Doe,Jane                103", "103:@FirstName=Anna;103:@LastName=Smith")]
        [InlineData("NAM4Doe,Jane                103  101", "101:@FirstName=Jane;101:@LastName=Doe;101:@Internal=false;103:@FirstName=;103:@Internal=true")]
        [InlineData("NAM4Doe,Jane                103  103", "103:@FirstName=Anna")]
        [InlineData("RST0   103", "103:@Internal=true")]
        public void RecordsSetTheRooms(string frames, string expected)
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                // 103 starts with 3 messages, 2 of them new, so after "MW 0" only the new count
                // drops to 0.
                Harness.Ext("103").VoiceMailBox = new VMBInformation(3, 2);
                string[] sent = frames.Split(';');
                Assert.Equal(new string(ACK[0], sent.Length), h.Send(sent));
                Harness.AssertSaved(expected);
            }
        }

        [Fact]
        public void BadStatusIsAnsweredWithNakAndNotActedOn()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                // Status digits 5, 7 and 5 are out of range, so they get NAK and change nothing,
                // while "DND0" gets ACK.
                Assert.Equal(NAK + NAK + NAK + ACK, h.Send("CHK5   103", "DND7   101", "MW 5   101", "DND0   101"));
                Harness.AssertSaved("103:@FirstName=Anna;103:@LastName=Smith");
            }
        }

        [Fact]
        public void WakeUpTimesAreSetForTodayOrTheNextDayAndCancelled()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            using (var pipe = h.ConnectPipe())
            {
                string today = DateTime.Today.ToString("yyyy-MM-dd"), tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                // The four digits are HHMM: 0730 is today at 07:30, while 2430 and 2424 roll over
                // to the next day at 00:30 and 00:24.
                h.Send("WKP0730  101", "WKP2430  102", "WKP2424  103");
                pipe.WaitFor("ACK101;" + today + " 07:30#ACK102;" + tomorrow + " 00:30#ACK103;" + tomorrow + " 00:24#");
                string file = System.IO.File.ReadAllText(Harness.WakeupFile);
                Assert.Contains("<Extension value=\"101\">" + today + " 07:30</Extension>", file);
                Assert.Contains("<Extension value=\"102\">" + tomorrow + " 00:30</Extension>", file);
                Assert.Contains("<Extension value=\"103\">" + tomorrow + " 00:24</Extension>", file);
                // A blank time cancels the call for 101.
                h.Send("WKP      101");
                pipe.WaitFor("ACK101;rem#");
                Assert.Equal(new[] { "102", "103" }, h.WakeUpCalls.Keys);
                Assert.DoesNotContain("\"101\"", System.IO.File.ReadAllText(Harness.WakeupFile));
            }
        }

        [Fact]
        public void OnlyTheAcceptedPmsAddressMayConnect()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "3CXPMSIP", Value = "127.0.0.2" });
                using (var refused = h.ConnectPms())
                {
                    Harness.WaitUntil(() => refused.Closed);
                }
                // The original PMS connection still answers once its address is allowed again.
                PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "3CXPMSIP", Value = "127.0.0.1" });
                h.Pms.Send(ENQ);
                h.Pms.WaitFor(ACK);
            }
        }

        [Fact]
        public void LampMaidAndCallRegistrationGoOutWithTheHandshake()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                h.Pms.Send(ENQ);
                h.Pms.WaitFor(ACK);
                // Cleared so only the frames triggered below are compared.
                h.Pms.Clear();
                Extension room = Harness.Ext("101");
                room.VoiceMailBox = new VMBInformation(2, 1);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", room);
                h.Call("SendMaidCode", "3", "101");
                // Ending a connection between an external line and 101 is expected to send the
                // call record "MR 0001  101".
                PhoneSystem.Root.RaiseEvent("Deleted", "ACTIVECONNECTION", new ActiveConnection { DN = new ExternalLine { Number = "10000" }, InternalParty = room, Status = ConnectionStatus.Connected });
                // Every outgoing record is offered with ENQ, sent only after the PMS ACKs, and
                // must be the only text before the next ACK, so records never overlap.
                foreach (string frame in new[] { "MW 1   101", "STS3   101", "MR 0001  101" })
                {
                    h.Pms.WaitFor(ENQ);
                    h.Pms.Clear();
                    h.Pms.Send(ACK);
                    h.Pms.WaitFor(Harness.Rec(frame));
                    Assert.Equal(Harness.Rec(frame), h.Pms.Text);
                    h.Pms.Clear();
                    h.Pms.Send(ACK);
                }
            }
        }

        /// <summary>
        /// An empty or unparsable address leaves every client allowed.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("no address")]
        public void AnyPmsMayConnectWhileNoValidAddressIsSet(string ip)
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "3CXPMSIP", Value = ip });
                h.Pms.Send(ENQ);
                h.Pms.WaitFor(ACK);
            }
        }

        [Fact]
        public void ARecordSplitAcrossTwoWritesIsReadWhole()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                // The record is cut inside the room number, with a pause so the halves are
                // separate reads.
                h.Pms.Send("\u0002CHK1   1");
                System.Threading.Thread.Sleep(300);
                h.Pms.Send("01\u0003");
                h.Pms.WaitFor(ACK);
                Harness.WaitUntil(() => h.Processed == 1);
                Harness.AssertSaved("101:@LastName=101;101:@Internal=false");
            }
        }

        [Fact]
        public void ASecondPmsConnectionTakesOverFromTheFirst()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                h.Pms.Send(ENQ);
                h.Pms.WaitFor(ACK);
                // The new connection makes the service close the first one, and records then go
                // over the second.
                using (Peer second = h.ConnectPms())
                {
                    Harness.WaitUntil(() => h.Pms.Closed);
                    second.Send(Harness.Rec("CHK1   101"));
                    second.WaitFor(ACK);
                    Harness.WaitUntil(() => h.Processed == 1);
                    Harness.AssertSaved("101:@LastName=101;101:@Internal=false");
                }
            }
        }

        [Fact]
        public void ARefusedClientLeavesThePmsConnectionAlone()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "3CXPMSIP", Value = "127.0.0.1" });
                h.Pms.Send(ENQ);
                h.Pms.WaitFor(ACK);
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
                socket.Connect(IPAddress.Loopback, h.Port);
                using (var refused = new Peer(socket))
                {
                    Harness.WaitUntil(() => refused.Closed);
                }
                h.Pms.Clear();
                h.Pms.Send(ENQ);
                h.Pms.WaitFor(ACK);
            }
        }
    }
}
