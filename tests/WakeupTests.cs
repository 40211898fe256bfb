/*
 * Follows wake-up calls from request to placed call. Requests arrive as Fidelio WR records or as
 * pipe messages "extension;yyyy-MM-dd HH:mm#". The tests call the private CheckWakeUpCalls
 * themselves to place the calls that are due. Placed calls show up in PBXConnection.Calls as
 * "from->to" strings, and answered or failed calls are reported to the PMS as WA records and to
 * the pipe. The same class also covers PipeServer on its own and how raised phone-system events
 * change the service's private state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using syleZa;
using TCX.Configuration;
using TCX.PBXAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Wake-up calls, the pipe to the web UI, changes reported by the phone system
    /// </summary>
    public class WakeupTests
    {
        static string[] CallsSince(int count)
        {
            lock (PBXConnection.Calls)
            {
                // Returns only the calls added after the first count entries, copied while the
                // list is locked.
                return PBXConnection.Calls.Skip(count).ToArray();
            }
        }

        static string Past(string format)
        {
            // One minute in the past, formatted with the invariant culture, so a request with this
            // time is already due.
            return DateTime.Now.AddMinutes(-1).ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void DueCallsArePlacedAndReportedAnsweredOrNot()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            using (var pipe = h.ConnectPipe())
            {
                string day = Past("yyMMdd"), time = Past("HHmmss");
                // 102 gets a NoAnswerTimeout of -30; the second check below reports it as not
                // answered (ASNR), while 101 is answered.
                Harness.Ext("102").NoAnswerTimeout = -30;
                h.Send("WR|RN101|DA" + day + "|TI" + time + "|", "WR|RN102|DA" + day + "|TI" + time + "|", "WR|RN103|DA" + DateTime.Now.AddDays(1).ToString("yyMMdd") + "|TI070000|");
                int calls = PBXConnection.Calls.Count;

                h.Call("CheckWakeUpCalls");
                // Both due calls go to 800, the wakeup_DR of the shipped settings; 103, set for
                // tomorrow, is not called.
                Assert.Equal(new[] { "101->800", "102->800" }, CallsSince(calls));
                pipe.WaitFor("ACK101;rem#");
                pipe.WaitFor("ACK102;rem#");
                // Calls that were placed are removed from the list and the file, with "rem" sent
                // on the pipe.
                Assert.Equal(new[] { "103" }, h.WakeUpCalls.Keys);
                string file = File.ReadAllText(Harness.WakeupFile);
                Assert.DoesNotContain("\"101\"", file);
                Assert.Contains("<Extension value=\"103\">" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") + " 07:00</Extension>", file);
                // Placed calls are also logged in Calls.log beside the phone system's data file.
                Assert.Contains(" 101->800", File.ReadAllText(Path.Combine(Path.GetDirectoryName(PhoneSystem.DataFile), "Calls.log")));

                // A connected MakeCall connection on 101 counts as answered and yields WA with
                // ASOK and the original date and time.
                PhoneSystem.Root.RaiseEvent("Updated", "ACTIVECONNECTION", new ActiveConnection { DN = Harness.Ext("101"), ExternalParty = "MakeCall", Status = ConnectionStatus.Connected });
                h.Pms.WaitFor(Harness.Rec("WA|RN101|DA" + day + "|TI" + time + "|ASOK|"));
                // The second check reports 102 as not answered on both the pipe and the PMS link,
                // and places no new calls.
                h.Call("CheckWakeUpCalls");
                pipe.WaitFor("err_wk;102#");
                string got = h.Pms.WaitFor(Harness.Rec("WA|RN102|DA" + day + "|TI" + time + "|ASNR|"));
                Assert.DoesNotContain("err_wk;101#", pipe.Text);
                Assert.DoesNotContain("RN101|DA" + day + "|TI" + time + "|ASNR", got);
                Assert.Equal(2, CallsSince(calls).Length);
            }
        }

        [Fact]
        public void RoomInDndIsTakenOutOfItAroundTheCall()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            using (var pipe = h.ConnectPipe())
            {
                h.Send("RE|RN101|DNY|");
                var seen = new List<string>();
                // Each update records whether 101 is in DND and the last call placed at that
                // moment.
                PhoneSystem.Root.Updated += (s, e) => seen.Add((((Extension)e.ConfObject).UserStatus == UserStatusType.LoggedOn ? "DND " : "not DND ") + PBXConnection.Calls.LastOrDefault());
                pipe.Send("101;" + Past("yyyy-MM-dd HH:mm") + "#");
                pipe.WaitFor("ACK101;");
                int calls = PBXConnection.Calls.Count;
                h.Call("CheckWakeUpCalls");
                Assert.Equal(new[] { "101->800" }, CallsSince(calls));
                // Two updates: 101 is taken out of DND before the call is placed, and put back
                // after it.
                Assert.Equal(2, seen.Count);
                Assert.StartsWith("not DND", seen[0]);
                Assert.Equal("DND 101->800", seen[1]);
                Harness.AssertSaved("101:@UserStatus=LoggedOn;101:@CurrentProfile=Away");
            }
        }

        [Fact]
        public void WakeUpIvrMissingGoesToThePipeUntilWakeupDrNamesOne()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            using (var pipe = h.ConnectPipe())
            {
                // Private fields are set so the wake-up destination 999 counts as missing.
                h.Set("wakeUpDr", "999");
                h.Set("_wakeupDrExists", false);
                int calls = PBXConnection.Calls.Count;
                pipe.Send("101;" + Past("yyyy-MM-dd HH:mm") + "#");
                pipe.WaitFor("ACK101;");
                h.Call("CheckWakeUpCalls");
                // With no destination, the pipe gets err_wkdr, no call is placed and the request
                // is dropped.
                pipe.WaitFor("err_wkdr;101#");
                Assert.Empty(CallsSince(calls));
                Assert.Empty(h.WakeUpCalls);

                // A WAKEUPDR update to 800 makes the next due call go out again.
                PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "WAKEUPDR", Value = "800" });
                pipe.Send("102;" + Past("yyyy-MM-dd HH:mm") + "#");
                pipe.WaitFor("ACK102;");
                h.Call("CheckWakeUpCalls");
                Assert.Equal(new[] { "102->800" }, CallsSince(calls));
            }
        }

        [Fact]
        public void PipeSetsAndRemovesWakeUpCalls()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            using (var pipe = h.ConnectPipe())
            {
                pipe.Send("101;2026-12-15 07:30#");
                pipe.WaitFor("ACK101;2026-12-15 07:30#");
                Assert.Equal(new DateTime(2026, 12, 15, 7, 30, 0), h.WakeUpCalls["101"]);
                pipe.Send("remove:101#");
                pipe.WaitFor("ACK101;rem#");
                // A removal from the pipe is sent to the PMS as WC with empty DA and TI.
                h.Pms.WaitFor(Harness.Rec("WC|RN101|DA|TI|"));
                Assert.Empty(h.WakeUpCalls);

                pipe.Send("102;2026-12");
                // A message without "#" is held in _incompletePipeMess until the rest arrives.
                Harness.WaitUntil(() => (string)h.Get("_incompletePipeMess") == "102;2026-12");
                // This write completes 102 and also carries a whole request for 103.
                pipe.Send("-15 08:00#103;2026-12-16 06:00#");
                pipe.WaitFor("ACK102;2026-12-15 08:00#ACK103;2026-12-16 06:00#");
                Assert.Equal(new DateTime(2026, 12, 15, 8, 0, 0), h.WakeUpCalls["102"]);
            }
        }

        [Fact]
        public void ClosingThePipeEndsItsListener()
        {
            var server = new PipeServer { PipeName = "\\\\.\\pipe\\HotelApp-" + Guid.NewGuid().ToString("N") };
            server.Start();
            // Substring(9) drops the 9-character "\\.\pipe\" prefix to get the bare pipe name.
            var client = new System.IO.Pipes.NamedPipeClientStream(".", server.PipeName.Substring(9), System.IO.Pipes.PipeDirection.InOut);
            client.Connect(5000);
            // Waits until the server has the client, so the message below is not sent too early.
            Harness.WaitForPipeClient(server);
            using (var peer = new Peer(client))
            {
                server.SendMessage("hello#");
                peer.WaitFor("hello#");
                server.CloseConnection();
                var listener = (Thread)typeof(PipeServer).GetField("_listenThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
                // The listener thread must end within 5 s of CloseConnection.
                Assert.True(listener.Join(5000));
            }
        }

        [Fact]
        public void ChangesFromThePhoneSystemTakeEffect()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                var fresh = new Extension { Number = "101", FirstName = "Fresh" };
                // An updated DN replaces the stored Extension for its number with the new object.
                PhoneSystem.Root.RaiseEvent("Updated", "DN", fresh);
                var extDict = (Dictionary<string, Extension>)h.Get("_extDict");
                Assert.Same(fresh, extDict["101"]);
                // CALLHISTITERIVL is parsed into the int _callHistInt.
                PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "CALLHISTITERIVL", Value = "120" });
                Assert.Equal(120, h.Get("_callHistInt"));
                PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "WAKEUPDR", Value = "801" });
                Assert.Equal("801", h.Get("wakeUpDr"));

                string conf = Path.Combine(ServiceSetup.DataPath, "Bin/3CXHotelConfFile.xml");
                string original = File.ReadAllText(conf);
                try
                {
                    File.WriteAllText(conf, original.Replace("<GROUPS>Rooms</GROUPS>", "<GROUPS>MANAGEMENT,,Rooms</GROUPS>"));
                    // GROUPCHANGED makes the groups reload from the file; finally restores the
                    // file and reloads them again.
                    PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", new Parameter { Name = "GROUPCHANGED", Value = "1" });
                    Assert.Equal(new[] { "Rooms", "__MANAGEMENT__" }, Utilities.ExistGroups);
                }
                finally
                {
                    File.WriteAllText(conf, original);
                    Utilities.ReloadGroups();
                }

                // Deleting only the voice-mail info of 103 keeps 103 in the extension dictionary,
                // while deleting a DN removes it from both dictionaries.
                PhoneSystem.Root.RaiseEvent("Deleted", "VMBOXINFO", Harness.Ext("103"));
                PhoneSystem.Root.RaiseEvent("Deleted", "DN", fresh);
                PhoneSystem.Root.RaiseEvent("Deleted", "DN", Harness.Ext("102"));
                Assert.Equal(new[] { "103" }, extDict.Keys);
                var voiceMail = (Dictionary<DN, VMBInformation>)h.Get("_voiceMailDict");
                Assert.False(voiceMail.ContainsKey(fresh) || voiceMail.ContainsKey(Harness.Ext("102")));
            }
        }
    }
}
