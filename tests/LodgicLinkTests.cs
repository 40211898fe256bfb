/*
 * Drives the LodgicLink protocol through a fake PMS. Frame builds the exact bytes both for what
 * the PMS sends and for what it expects back. Each received frame must be acknowledged with type
 * 45 carrying the same transaction and sequence. The acknowledgement can come before the room is
 * changed, so tests wait on h.Processed before checking saved state.
 */
using System.Linq;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LodgicLink frames between the service and a fake PMS
    /// </summary>
    public class LodgicLinkTests
    {
        /// <summary>
        /// STX, type, dmm 333, reserved 00, transaction, sequence, fields given as "id:data", ETX
        /// and the LRC: the XOR of every byte after STX up to ETX
        /// </summary>
        static string Frame(int type, int transaction, int sequence, params string[] fields)
        {
            // Fields are split on ":" and only the first two parts are used, so data must not
            // contain ":". For example, Frame(45, 7, 3) has the body "45" "33300" "0007" "0003"
            // then ETX, and the field "174:101" adds "174" "003" "101".
            string body = type.ToString("D2") + "33300" + transaction.ToString("D4") + sequence.ToString("D4")
                + string.Concat(fields.Select(f => f.Split(':')).Select(f => f[0].PadLeft(3, '0') + f[1].Length.ToString("D3") + f[1])) + "\u0003";
            // The LRC is the XOR of every body character, ETX included but STX not, appended as
            // one char.
            return "\u0002" + body + (char)body.Aggregate(0, (lrc, c) => lrc ^ c);
        }

        [Fact]
        public void CheckInIsActedOnAndAcknowledged()
        {
            using (var h = new Harness(SuppProtocols.LodgicLink))
            {
                // Type 14 for room 101, with a name field (id 8).
                h.Pms.Send(Frame(14, 7, 3, "174:101", "8:John Smith"));
                // The acknowledgement has no fields, and Assert.Equal shows that nothing came
                // before it.
                Assert.Equal(Frame(45, 7, 3), h.Pms.WaitFor(Frame(45, 7, 3)));
                Harness.WaitUntil(() => h.Processed == 1);
                Harness.AssertSaved("101:@FirstName=John;101:@LastName=Smith;101:@Internal=false");
            }
        }

        /// <summary>
        /// The fields string is split on ";" into Frame arguments. Type 18 moves the guest from 103
        /// (field 174) to 102 (field 165); its names are blank unless a field 8 name is added.
        /// </summary>
        [Theory]
        [InlineData(15, "174:103", "103:@FirstName=;103:@LastName=;103:@Internal=true")]
        [InlineData(18, "174:103;165:102", "102:@FirstName=;102:@LastName=;103:@FirstName=;103:@Internal=true")]
        [InlineData(18, "174:103;165:102;8:Jane Doe", "102:@FirstName=Jane;102:@LastName=Doe;102:@Internal=false;103:@FirstName=")]
        [InlineData(19, "174:101;144:1", "101:@UserStatus=LoggedOn;101:@CurrentProfile=Away")]
        [InlineData(60, "174:103;144:0", "103:@Internal=true")]
        public void RoomMessagesAreActedOnAndAcknowledged(int type, string fields, string expected)
        {
            using (var h = new Harness(SuppProtocols.LodgicLink))
            {
                h.Pms.Send(Frame(type, 12, 1, fields.Split(';')));
                h.Pms.WaitFor(Frame(45, 12, 1));
                Harness.WaitUntil(() => h.Processed == 1);
                Harness.AssertSaved(expected);
            }
        }

        [Fact]
        public void CountRequestIsAnsweredWithTheNewMessageCount()
        {
            using (var h = new Harness(SuppProtocols.LodgicLink))
            {
                Harness.Ext("101").VoiceMailBox = new VMBInformation(5, 2);
                // Two count requests in one write; the second names 999, which has no extension.
                h.Pms.Send(Frame(22, 9, 4, "174:101") + Frame(22, 10, 1, "174:999"));
                // The count reply reuses transaction 9, bumps the sequence from 4 to 5, and adds
                // field 171 with the new-message count 2 from VMBInformation(5, 2).
                h.Pms.WaitFor(Frame(22, 9, 5, "174:101", "171:2"));
                string got = h.Pms.WaitFor(Frame(45, 10, 1));
                // Two acknowledgements plus one count reply make up the whole text, so 999 is
                // acknowledged but gets no count reply.
                Assert.Equal(Frame(45, 9, 4).Length * 2 + Frame(22, 9, 5, "174:101", "171:2").Length, got.Length);
            }
        }

        [Fact]
        public void NewMessageNotificationIsSentAgainOnRequestAndWaitsForItsAcknowledgement()
        {
            using (var h = new Harness(SuppProtocols.LodgicLink))
            {
                Extension room = Harness.Ext("101");
                room.VoiceMailBox = new VMBInformation(1, 1);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", room);
                // The unsolicited type 36 notification uses transaction and sequence 0, with
                // fields in the order 144, 171, 174.
                string first = Frame(36, 0, 0, "144:0", "171:1", "174:101");
                h.Pms.WaitFor(first);
                // a newer count while the first is not acknowledged is sent and is the one pending
                room.VoiceMailBox = new VMBInformation(2, 2);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", room);
                string pending = Frame(36, 0, 0, "144:0", "171:2", "174:101");
                h.Pms.WaitFor(first + pending);
                // Type 46 from the PMS asks for a resend, and the service repeats the pending
                // count-2 frame, not the first one.
                h.Pms.Send(Frame(46, 0, 0));
                h.Pms.WaitFor(first + pending + pending);
                // The 45 acknowledges the pending frame, so the 46 after it has nothing left to
                // resend.
                h.Pms.Send(Frame(45, 0, 0) + Frame(46, 0, 0));
                // Three frames were handled: the first 46, then the 45, then the last 46.
                Harness.WaitUntil(() => h.Processed == 3);
                room.VoiceMailBox = new VMBInformation(3, 3);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", room);
                string got = h.Pms.WaitFor(Frame(36, 0, 0, "144:0", "171:3", "174:101"));
                // All these notification frames have the same length, so four of them means first,
                // pending twice and the new one, with no resend after the last 46.
                Assert.Equal(4 * pending.Length, got.Length);
            }
        }

        /// <summary>
        /// The frame has 43 chars: the first field holds 16–24 and the second field 25–40. Cut 20
        /// falls in the first field's length, cut 26 in the second field's id, and cut 34 in the
        /// second field's data.
        /// </summary>
        [Theory]
        [InlineData(20)]
        [InlineData(26)]
        [InlineData(34)]
        public void AFieldSplitAcrossTwoWritesIsReadWhole(int at)
        {
            using (var h = new Harness(SuppProtocols.LodgicLink))
            {
                string frame = Frame(14, 7, 3, "174:101", "8:John Smith");
                h.Pms.Send(frame.Substring(0, at));
                // The pause makes the two halves arrive as separate reads.
                System.Threading.Thread.Sleep(300);
                h.Pms.Send(frame.Substring(at));
                h.Pms.WaitFor(Frame(45, 7, 3));
                Harness.WaitUntil(() => h.Processed == 1);
                Harness.AssertSaved("101:@FirstName=John;101:@LastName=Smith;101:@Internal=false");
            }
        }
    }
}
