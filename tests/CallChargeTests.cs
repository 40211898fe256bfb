/*
 * Tests the service's call-charge path against a PostgreSQL callhistory3 table and a Harness
 * around the service. Each test writes a call row with a random dialled number and raises an
 * ActiveConnection Deleted event to end the call. It then runs the service's CheckWakeUpCalls pass
 * and reads the next frame posted or the log. Rows are deleted by their dialled number in finally
 * blocks, so each test removes only its own. The log-size test lowers the shared Utilities limits
 * and restores them afterwards.
 */
using System;
using System.Text.RegularExpressions;
using Npgsql;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Call charges: a call between a room and an external line ends, its row in the phone
    /// system's callhistory3 table is looked up and posted to the PMS
    /// </summary>
    public class CallChargeTests
    {
        private static void Sql(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(Utilities.GetConnStr()))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("p" + i, values[i]);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a call of the room to the number (each test's own, for clean-up), started 5 s
        /// before it was answered
        /// </summary>
        private static void InsertCall(string room, string dialled, DateTime answered, TimeSpan duration, decimal cost)
        {
            Sql("INSERT INTO callhistory3 (from_no, to_no, starttime, answertime, duration, totalcost) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                room, dialled, answered.AddSeconds(-5), answered, duration, cost);
        }

        /// <summary>
        /// dn and internalParty fill the connection's DN and InternalParty, which is how the tests
        /// choose which leg ends and with whom.
        /// </summary>
        private static void EndCall(int callId, DN dn, DN internalParty, DateTime answered)
        {
            PhoneSystem.Root.RaiseEvent("Deleted", "ACTIVECONNECTION", new ActiveConnection
            {
                CallID = callId, DN = dn, InternalParty = internalParty, Status = ConnectionStatus.Connected, LastChangeStatus = answered
            });
        }

        [Fact]
        public void EndedExternalCallIsPostedWithItsChargeFromTheCallHistory()
        {
            ServiceSetup.Init();
            string dialled = "0049" + new Random().Next(1000000, 9999999);
            DateTime answered = DateTime.Now.AddSeconds(-70);
            // Trimmed to whole seconds so the expected yyMMddHHmmss stamp matches what is posted.
            answered = answered.AddTicks(-(answered.Ticks % TimeSpan.TicksPerSecond));
            // Duration 1 h 2 min 5 s and cost 12.5 are expected back as DU010205 and TA1250.
            InsertCall("101", dialled, answered, new TimeSpan(1, 2, 5), 12.5m);
            try
            {
                using (var h = new Harness(SuppProtocols.Fidelio))
                {
                    // the lookup waits CALLHISTITERIVL + 30 s; -30 makes it due at once
                    Harness.ChangeParameter("CALLHISTITERIVL", "-30");
                    Extension room = PhoneSystem.Root.GetExtensions()[0];

                    // The external line's leg ends with the room as its internal party; the frame
                    // expects room 101, matching the row's from_no.
                    EndCall(7, new ExternalLine { Number = "10000" }, room, answered);
                    h.Call("CheckWakeUpCalls");

                    // DA and TI are captured so their joined digits can be compared with the start
                    // time (answered minus the 5 s from InsertCall); P# is the sequence number the
                    // log line must repeat.
                    Match ps = Regex.Match(h.NextFrame(), @"^PS\|RN101\|TA1250\|DA(\d{6})\|TI(\d{6})\|P#(\d+)\|DD" + dialled + @"\|PTC\|DU010205\|$");
                    Assert.True(ps.Success);
                    Assert.Equal(answered.AddSeconds(-5).ToString("yyMMddHHmmss"), ps.Groups[1].Value + ps.Groups[2].Value);
                    Assert.Contains("|Sending call charge information from extension 101 to destination " + dialled + " with sequence no " + ps.Groups[3].Value,
                        Harness.Log("CallCharge.log"));
                }
            }
            finally
            {
                Sql("DELETE FROM callhistory3 WHERE to_no = @p0", dialled);
            }
        }

        [Theory]
        [InlineData(true, "Rooms", "0.75", "TA75")]      // the extension's leg ends first; leading zero dropped
        [InlineData(false, "Staff", "3", null)]        // a room outside the configured groups is not charged
        [InlineData(false, "Rooms", "0", null)]        // no charged row: nothing is posted
        public void ChargesFollowTheCallLegsGroupsAndRows(bool extensionLegFirst, string group, string cost, string posted)
        {
            ServiceSetup.Init();
            string dialled = "0044" + new Random().Next(1000000, 9999999);
            DateTime answered = DateTime.Now.AddSeconds(-40);
            answered = answered.AddTicks(-(answered.Ticks % TimeSpan.TicksPerSecond));
            InsertCall("102", dialled, answered, TimeSpan.FromSeconds(30), decimal.Parse(cost, System.Globalization.CultureInfo.InvariantCulture));
            try
            {
                // The parameter is passed to the Harness constructor here instead of being changed
                // after start.
                using (var h = new Harness(SuppProtocols.Fidelio, "CALLHISTITERIVL", "-30"))
                {
                    Extension room = PhoneSystem.Root.GetExtensions()[1];
                    // Renaming the room's first group puts it inside or outside the charged
                    // groups.
                    room.Groups[0].Name = group;
                    var line = new ExternalLine { Number = "10000" };
                    if (extensionLegFirst)
                    {
                        // The extension's leg ends first, then the line's leg with no internal
                        // party.
                        EndCall(8, room, line, answered);
                        EndCall(8, line, null, answered);
                    }
                    else
                    {
                        EndCall(8, line, room, answered);
                    }
                    h.Call("CheckWakeUpCalls");
                    h.Dial("102", "*551"); // a maid code after it: the next frame shows what came first

                    string frame = h.NextFrame();
                    if (posted == null)
                    {
                        // The maid frame coming first shows that nothing was posted for the call.
                        Assert.Equal("RE|RN102|RS1|", frame);
                    }
                    else
                    {
                        // Cost 0.75 is expected as TA75 and the 30 s duration as DU000030.
                        Assert.Matches(@"^PS\|RN102\|" + posted + @"\|DA\d{6}\|TI\d{6}\|P#\d+\|DD" + dialled + @"\|PTC\|DU000030\|$", frame);
                    }
                }
            }
            finally
            {
                Sql("DELETE FROM callhistory3 WHERE to_no = @p0", dialled);
            }
        }

        [Fact]
        public void ACallNotYetDueStaysQueued()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // Answered just now, so under the default interval the lookup is not yet due after
                // one pass.
                EndCall(9, new ExternalLine { Number = "10000" }, PhoneSystem.Root.GetExtensions()[0], DateTime.Now);
                h.Call("CheckWakeUpCalls");

                // Harness.Invoke calls the Count property through its getter method name.
                Assert.Equal(1, Harness.Invoke(h.Get("_scheduledCostCalls"), "get_Count"));
            }
        }

        [Theory]
        [InlineData("WriteMiniBarLog", "Minibar.log")]
        [InlineData("WriteCallChargeLog", "CallCharge.log")]
        public void LogsAreEmptiedPastTheirSizeLimit(string write, string file)
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // The limits are static and shared by every test, so they are saved here and put
                // back in finally.
                int minibarLimit = Utilities.MaxMinibarLogSize, chargeLimit = Utilities.MaxCallChargeLogSize;
                try
                {
                    h.Call(write, "first line");
                    // A 5-byte limit is below the size of the first line, so the next write leaves
                    // only the second line in the file.
                    Utilities.MaxMinibarLogSize = Utilities.MaxCallChargeLogSize = 5;
                    h.Call(write, "second line");

                    Assert.Equal("second line" + Environment.NewLine, Harness.Log(file));
                }
                finally
                {
                    Utilities.MaxMinibarLogSize = minibarLimit;
                    Utilities.MaxCallChargeLogSize = chargeLimit;
                }
            }
        }
    }
}
