/*
 * Runs the Fidelio (FIAS) link end to end through a Harness that connects a fake PMS over
 * loopback. Each record is framed with Harness.Rec and sent either raw through h.Pms.Send or
 * through h.Send. The tests then read back what the service wrote: the PMS socket text, saved
 * extension attributes, log files, the wake-up file or the pipe. Assertions follow h.Send
 * directly, so it is relied on to return only after the records are handled. Every test builds its
 * own Harness in a using block, but static switches such as Utilities.HasToRequestDbSwapOnStartUp
 * outlive it and must be reset by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The FIAS link with a fake PMS on a loopback port
    /// </summary>
    public class FiasTests
    {
        [Fact]
        public void LinkStartIsAnsweredAndLinkAliveAsksForTheDatabaseOnce()
        {
            // The flag is static, so the finally block resets it even when an assertion fails;
            // otherwise it would leak into later tests.
            try
            {
                using (var h = new Harness(SuppProtocols.Fidelio))
                {
                    // Set before the link start is sent, because every DR assertion below depends
                    // on it.
                    Utilities.HasToRequestDbSwapOnStartUp = true;
                    h.Pms.Send(Harness.Rec("LS|DA261214|TI120000|"));
                    string got = h.Pms.WaitFor("\u0002LA|");
                    // The reply must open with the link description (LD, with six-digit date and
                    // time) followed by the first link record, the one for GI.
                    Assert.Matches("^\u0002LD\\|DA\\d{6}\\|TI\\d{6}\\|V#1.01\\|IFPB\\|\u0003\u0002LR\\|RIGI\\|FLRNG#GSGNGFGTSF\\|\u0003", got);
                    // Each string is a record type glued to its field list; the Replace below
                    // turns "GOFLRNG#GSSF" into "LR|RIGO|FLRNG#GSSF|".
                    foreach (string r in new[] { "GOFLRNG#GSSF", "GCFLRNROG#GSGNGFGT", "WRFLRNDATI", "WCFLRNDATI", "WAFLRNDATIAS", "REFLRNDNCSRSVMML",
                        "PSFLRNTADATIP#DDPTMAM#DUWSSO", "PAFLRNDATIASP#WSSO" })
                    {
                        Assert.Contains(Harness.Rec("LR|RI" + r.Replace("FL", "|FL") + "|"), got);
                    }
                    // Anchored at the end: the link start reply is closed by a link alive record.
                    Assert.Matches("\u0002LA\\|DA\\d{6}\\|TI\\d{6}\\|\u0003$", got);
                    // Answering the link start alone must not yet request the database.
                    Assert.DoesNotContain("DR|", got);

                    h.Send("LA|DA261214|TI120100|", "LA|DA261214|TI120200|", "WC|RN101|");
                    h.Pms.WaitFor("\u0002DR|");
                    h.Send("LA|DA261214|TI120300|");
                    // Gives the service time to send a second DR if it would; the whole socket
                    // text must still hold exactly one.
                    System.Threading.Thread.Sleep(300);
                    Assert.Single(Regex.Matches(h.Pms.Text, "DR\\|").Cast<Match>());
                }
            }
            finally
            {
                Utilities.HasToRequestDbSwapOnStartUp = false;
            }
        }

        /// <summary>
        /// Expected values are ";"-separated "extension:xpath=value" pairs. In these cases GO with
        /// GSY keeps the names already in 103 while GSN clears them and sets Internal=true, GC with
        /// RO moves the guest from 103 to 102, XC with ASOK clears while ASNG keeps, and RE with
        /// DNY sets LoggedOn and Away.
        /// </summary>
        [Theory]
        [InlineData("GI|RN101|GNSmith|GFJohn|", "101:@FirstName=John;101:@LastName=Smith;101:@Internal=false")]
        [InlineData("GI|RN101|GNWAGNER|GFBERNARD|", "101:@FirstName=BERNARD;101:@LastName=WAGNER;101:@Internal=false;101:@CurrentProfile=Available;101:Properties/DNProperty[@Name='STARTTIME']/@Name=STARTTIME")]
        [InlineData("GO|RN103|GSY|", "103:@FirstName=Anna;103:@LastName=Smith")]
        [InlineData("GO|RN103|GSN|", "103:@FirstName=;103:@LastName=;103:@Internal=true")]
        [InlineData("GC|RN103|GNWAGNER|GFJane|", "103:@FirstName=Jane;103:@LastName=WAGNER")]
        [InlineData("GC|RN102|RO103|", "102:@FirstName=Anna;102:@LastName=Smith;103:@FirstName=;103:@Internal=true")]
        [InlineData("XC|RN103|ASOK|", "103:@FirstName=;103:@LastName=")]
        [InlineData("XC|RN103|ASNG|", "103:@FirstName=Anna")]
        [InlineData("RE|RN103|DNY|CS0|", "103:@UserStatus=LoggedOn;103:@CurrentProfile=Away;103:@Internal=true")]
        [InlineData("RE|RN101|DNN|CS1|", "101:@UserStatus=LoggedOff;101:@CurrentProfile=Available;101:@Internal=false")]
        public void GuestRecordsSetTheRooms(string record, string expected)
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                h.Send(record);
                Harness.AssertSaved(expected);
            }
        }

        [Fact]
        public void WakeUpRequestAndClearReachThePipeAndTheFile()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            using (var pipe = h.ConnectPipe())
            {
                // 999 is not an extension, so only 101 reaches WakeUpCalls.
                h.Send("WR|RN101|DA261215|TI073000|", "WR|RN999|DA261215|TI073000|");
                // The pipe gets "ACK<extension>;<yyyy-MM-dd HH:mm>#", converted from the DA and TI
                // fields.
                pipe.WaitFor("ACK101;2026-12-15 07:30#");
                Assert.Contains("<Extension value=\"101\">2026-12-15 07:30</Extension>", File.ReadAllText(Harness.WakeupFile));
                Assert.Equal(new DateTime(2026, 12, 15, 7, 30, 0), h.WakeUpCalls["101"]);
                Assert.Single(h.WakeUpCalls);

                h.Send("WC|RN101|DA261215|TI073000|");
                pipe.WaitFor("ACK101;rem#");
                Assert.DoesNotContain("101", File.ReadAllText(Harness.WakeupFile));
                Assert.Empty(h.WakeUpCalls);
            }
        }

        [Fact]
        public void PostingAnswersGoToTheLogOfTheirPosting()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // Registers sequence numbers with their posting type through the private
                // addPostingSequence, so a PA answer can be routed: 901 to the minibar log and 902
                // to the call charge log.
                h.Call("addPostingSequence", 901, PostingTypes.Minibar);
                h.Call("addPostingSequence", 902, PostingTypes.CallCharge);
                // After the first answer for 901, the repeat of 901 is expected to match no type,
                // and the record without P# is expected to fail interpretation; both errors land
                // in HotelService.log.
                h.Send("PA|RN101|ASOK|P#901|DA261214|TI120000|", "PA|RN102|ASNG|P#902|DA261214|TI120000|", "PA|RN101|ASOK|P#901|", "PA|RN101|ASOK|");
                string minibar = Harness.Log("Minibar.log");
                string charges = Harness.Log("CallCharge.log");
                // Anchored at the end, so the accepted line must be the last one in its log.
                Assert.Matches("\\|Posting accepted from extension 101 with sequence number 901\r?\n$", minibar);
                Assert.Matches("\\|Posting NOT accepted from extension 102 with sequence number 902\r?\n$", charges);
                string log = Harness.Log("HotelService.log");
                Assert.Contains("Posting response arrived for sequence '901', but posting type could not be matched.", log);
                Assert.Contains("Error when interpreting the fidelio message: PA|RN101|ASOK|", log);
            }
        }

        [Fact]
        public void BadAndUnknownRecordsAreLoggedAndTheLinkGoesOn()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // Bytes before an ETX with no STX, a record without separators and an unknown type
                // ZZ, all in one write; the link must keep reading after them.
                h.Pms.Send("junk\u0003" + Harness.Rec("GIRN101GNLost") + Harness.Rec("ZZ|RN101|"));
                h.Send("DS|DA261214|", "GI|RN102|GNKept|");
                // 101 keeps an empty first name, so the separator-less GI record was not applied,
                // while the later GI for 102 was.
                Harness.AssertSaved("102:@FirstName=Kept;101:@FirstName=");
                // Feeds the same separator-less text straight to the interpreter, so the error
                // line it logs is checked below.
                h.Call("InterPretFidelioMess", "GIRN101GNLost");
                string log = Harness.Log("HotelService.log");
                Assert.Contains("Message received from fidelio: DS|DA261214|", log);
                Assert.Contains("Error when interpreting the fidelio message: GIRN101GNLost", log);
            }
        }

        [Fact]
        public void NewVoicemailCountLightsTheLampOfRoomsInTheGroups()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // 102 is placed in a group named Staff; 101 keeps the harness setup.
                Extension room = Harness.Ext("101"), staff = Harness.Ext("102");
                staff.Groups = new[] { new TCX.Configuration.Group { Name = "Staff" } };
                room.VoiceMailBox = new VMBInformation(3, 2);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", room);
                h.Pms.WaitFor(Harness.Rec("RE|RN101|VM0201|"));
                // Repeating the same count and changing the Staff member's box must both send
                // nothing; only 101 dropping to zero new messages sends a second RE.
                room.VoiceMailBox = new VMBInformation(3, 2);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", room);
                staff.VoiceMailBox = new VMBInformation(1, 1);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", staff);
                room.VoiceMailBox = new VMBInformation(3, 0);
                PhoneSystem.Root.RaiseEvent("Updated", "VMBOXINFO", room);
                string got = h.Pms.WaitFor(Harness.Rec("RE|RN101|VM0003|"));
                // Exactly two RE records: the repeated count and the Staff extension produced
                // none.
                Assert.Equal(2, Regex.Matches(got, "RE\\|").Count);
            }
        }
    }
}
