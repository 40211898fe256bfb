/*
 * Tests the service's dial-code web server through a Harness that sends HTTP requests as dialled
 * codes from a room. It checks the frames posted, the log files and the wake-up pipe. Handled
 * codes answer 200 with a success or failed media file, so each test checks both the media and
 * what was or was not posted. Parameters are changed through Harness.ChangeParameter while the
 * server runs, to show the change applies without a manual restart, and one test holds the
 * service's file mutex from another thread during start.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The IVR dial-code web server and the maid, minibar and wake-up codes it takes, behind the
    /// licence check
    /// </summary>
    public class DialCodeTests
    {
        [Fact]
        public void FidelioMaidCodeAnswersSuccessStoresRoomStatusAndPostsRE()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // The access code *55 followed by 3 sets maid status 3: posted as RE with RS3 and
                // stored in the extension's ROOMSTAT property.
                string answer = h.Dial("101", "*553");

                Assert.StartsWith("HTTP/1.1 200 OK", answer);
                Assert.Contains("<audio src=\"success.wav\"/>", answer);
                Assert.Equal("RE|RN101|RS3|", h.NextFrame());
                PhoneSystem.DataFile = PhoneSystem.DataFile; // loads the data file anew
                Assert.Equal("3", PhoneSystem.Root.GetExtensions()[0].GetPropertyByName("ROOMSTAT").Value);
            }
        }

        [Fact]
        public void FidelioMinibarCodePostsOnePSAndLogsEachItem()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // After *55 the fields come in pairs of item code and count, here item 1 twice and
                // item 2 once. They go out as one PS frame, and each item is logged with the
                // shared sequence number.
                string answer = h.Dial("102", "*55*1*2*2*1");

                Assert.StartsWith("HTTP/1.1 200 OK", answer);
                Assert.Contains("success.wav", answer);
                Match ps = Regex.Match(h.NextFrame(), @"^PS\|RN102\|PTM\|MA1\|M#2\|MA2\|M#1\|DA\d{6}\|TI\d{6}\|P#(\d+)\|$");
                Assert.True(ps.Success);
                string log = Harness.Log("Minibar.log");
                Assert.Contains("|Send 2 item(s) request for minibar code 1[Water] from extension 102 with sequence no " + ps.Groups[1].Value, log);
                Assert.Contains("|Send 1 item(s) request for minibar code 2[Beer] from extension 102 with sequence no " + ps.Groups[1].Value, log);
            }
        }

        [Theory]
        [InlineData("*55*9*1")]     // unknown item
        [InlineData("*55*1*2*2")]   // odd number of fields
        [InlineData("*557")]        // maid codes end at 6 under Fidelio
        [InlineData("*44*1*2")]     // another access code
        public void RejectedCodesAnswerTheFailedMediaAndPostNothing(string to)
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // The log length before dialling; the same length afterwards shows nothing was
                // logged.
                long minibarLog = Harness.Log("Minibar.log").Length;

                string answer = h.Dial("101", to);

                Assert.StartsWith("HTTP/1.1 200 OK", answer);
                Assert.Contains("<audio src=\"failed.wav\"/>", answer);
                Assert.Equal(minibarLog, Harness.Log("Minibar.log").Length);
                // A valid maid code is dialled afterwards, so the next frame must be its RE if the
                // rejected code posted nothing.
                h.Dial("101", "*551");
                Assert.Equal("RE|RN101|RS1|", h.NextFrame()); // nothing was posted before it
            }
        }

        [Fact]
        public void TcxPmsMaidAndMinibarCodesSendStsAndMnbFrames()
        {
            using (var h = new Harness(SuppProtocols.TCXPMS))
            {
                Assert.Contains("success.wav", h.Dial("101", "*559"));
                Assert.Contains("success.wav", h.Dial("101", "*55*2*3"));

                // Under SuppProtocols.TCXPMS the maid status goes out as STS and the minibar
                // fields as MNB, padded to 30 characters before the room.
                Assert.Equal("STS9   101", h.NextFrame());
                Assert.Equal("MNB " + "*2*3".PadRight(30) + "  101", h.NextFrame());
                Assert.Contains("|Send 3 item(s) request for minibar code 2[Beer] from extension 101", Harness.Log("Minibar.log"));
            }
        }

        [Fact]
        public void TenDigitCodeRegistersAWakeUpCallForTheRoom()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            using (var pipe = h.ConnectPipe())
            {
                // The ten digits after *55 are read as yyMMddHHmm; the call is confirmed on the
                // pipe as ACK room;yyyy-MM-dd HH:mm# and written to the wake-up file.
                string answer = h.Dial("103", "*552612240630");
                // Room 999 has no extension, so the same code answers 500.
                string unknownRoom = h.Dial("999", "*552612240630");

                Assert.StartsWith("HTTP/1.1 200 OK", answer);
                Assert.Contains("Wake up call successfully registered from phone for ext='103': 2612240630", answer);
                Assert.Equal("ACK103;2026-12-24 06:30#", pipe.WaitFor("ACK103;2026-12-24 06:30#"));
                Assert.Contains("<Extension value=\"103\">2026-12-24 06:30</Extension>", File.ReadAllText(Harness.WakeupFile));
                Assert.StartsWith("HTTP/1.1 500 Internal Server Error", unknownRoom);
            }
        }

        [Theory]
        [InlineData("GET /?from=101&to=*553 HTTP/1.1\r\n\r\n", "HTTP/1.1 404 Not Found")]
        [InlineData("GET /?dr=800&from=101&to= HTTP/1.1\r\n\r\n", "HTTP/1.1 404 Not Found")]
        [InlineData("POST /?dr=800&from=101&to=*553 HTTP/1.1\r\n\r\n", "")]
        public void RequestsWithoutTheFieldsOrNotGetGetNoDialCodeAnswer(string request, string answer)
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // Requests without dr, with an empty to, or with a method other than GET get no
                // dial-code answer; a POST gets no response at all.
                string got = h.Http(request);

                Assert.True(answer == "" ? got == "" : got.StartsWith(answer), got);
            }
        }

        [Theory]
        [InlineData("HOTELACCESSCODE", "#9", "#93", "success.wav")]
        [InlineData("HOTELSUCCMEDIAFILE", "done.wav", "*553", "done.wav")]
        [InlineData("HOTELFAILEDMEDIAFILE", "sorry.wav", "*558", "sorry.wav")]
        [InlineData("USEHOTELMINIBAR", "0", "*55*1*2", "failed.wav")]
        public void ParameterChangesTakeEffectOnTheNextRequest(string name, string value, string to, string media)
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // Each case changes one parameter and dials a code it affects: a new access code,
                // new success or failed media, or the minibar switched off.
                Harness.ChangeParameter(name, value);

                Assert.Contains("<audio src=\"" + media + "\"/>", h.Dial("101", to));
            }
        }

        [Fact]
        public void MinibarItemsReloadAndDirectionSwitchAtRunTime()
        {
            // Starting with the minibar off shows the items are picked up once it is switched on;
            // NumofItemsToCode puts the count first, so *3*2 means 3 of item 2.
            using (var h = new Harness(SuppProtocols.Fidelio, "USEHOTELMINIBAR", "0"))
            {
                Assert.Contains("failed.wav", h.Dial("101", "*55*1*2"));
                Harness.ChangeParameter("USEHOTELMINIBAR", "1");
                Harness.ChangeParameter("HOTELMINIBARDIRECTION", "NumofItemsToCode");

                Assert.Contains("success.wav", h.Dial("101", "*55*3*2"));
                Assert.Matches(@"^PS\|RN101\|PTM\|MA2\|M#3\|DA", h.NextFrame());
            }
        }

        [Fact]
        public void DialCodesOffStopTheServerAndANewPortMovesIt()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                int oldPort = h.WebPort, newPort = Harness.FreePort();
                // HOTELWEBSERVPATH holds the port; changing it stops the running server.
                Harness.ChangeParameter("HOTELWEBSERVPATH", newPort.ToString());
                Assert.False(h.WebRunning);
                // the restart is behind StartWebServer's licence check, which the stand-in refuses
                h.StartWebServer();
                Assert.Contains("success.wav", h.Http("GET /?dr=800&from=101&to=*551 HTTP/1.1\r\n\r\n", newPort));
                // Nothing listens on the old port any more, so the connection attempt fails.
                Assert.Throws<System.Net.Sockets.SocketException>(() => h.Http("GET / HTTP/1.1\r\n\r\n", oldPort));

                // With HOTELDIALCODEEN at 0 the server stops, and StartWebServer leaves it off
                // until the value is 1 again.
                Harness.ChangeParameter("HOTELDIALCODEEN", "0");
                Assert.False(h.WebRunning);
                Assert.Throws<System.Net.Sockets.SocketException>(() => h.Dial("101", "*551"));
                h.StartWebServer();
                Assert.False(h.WebRunning); // Start keeps it off while the dial codes are off
                Harness.ChangeParameter("HOTELDIALCODEEN", "1");
                h.StartWebServer();
                Assert.Contains("success.wav", h.Dial("101", "*551"));
            }
        }

        [Fact]
        public void AnEmptyAccessCodeTakesTheCodeAsDialled()
        {
            using (var h = new Harness(SuppProtocols.Fidelio, "HOTELACCESSCODE", ""))
            {
                // With an empty access code the whole dialled number is the code, so 3 is maid
                // status 3.
                Assert.Contains("success.wav", h.Dial("101", "3"));
                Assert.Equal("RE|RN101|RS3|", h.NextFrame());
            }
        }

        [Fact]
        public void StartGoesOnWhileTheFileLockIsHeldElsewhere()
        {
            using (var h = new Harness(SuppProtocols.Fidelio))
            {
                // Stops the web server so the later StartWebServer has to start it while another
                // thread owns _fileLockMutex.
                Harness.Invoke(h.Web, "Disconnect");
                var mutex = (Mutex)h.Get("_fileLockMutex");
                var held = new ManualResetEvent(false);
                var holder = new Thread(() => { mutex.WaitOne(); held.Set(); Thread.Sleep(2500); mutex.ReleaseMutex(); });
                holder.Start();
                // held is set only after the holder owns the mutex, so the start meets a held lock
                // for about 2.5 s.
                held.WaitOne();
                h.StartWebServer();
                holder.Join();
                // The minibar code working afterwards shows the start went through despite the
                // held lock.
                Assert.Contains("success.wav", h.Dial("101", "*55*1*2"));
            }
        }
    }
}
