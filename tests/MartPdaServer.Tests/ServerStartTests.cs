/*
 * Drives the server executable end to end from xUnit. Each test writes an INI config built by
 * Config and Section, starts the program through ProgramRun, and then checks per-terminal logs,
 * listening ports, quoted window texts and replies read through Terminal. One test instead builds
 * Pda02Form in this process and watches its log grid and the LOG_DATA files. The assembly
 * attribute turns off parallel runs, because the tests share ports, the window list, and the base
 * directory's config.ini and log folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using MART_PDA_SERVER;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MartPdaServer.Tests
{
    public class ServerStartTests
    {
        /// <summary>
        /// Builds the whole config text: a [공통] section with the update address and the connection
        /// string taken from Db, followed by the given terminal sections in the order passed.
        /// </summary>
        public static string Config(params string[] sections)
        {
            return "[공통]\nUPDATE_URL=127.0.0.1\nDB연결=" + Db.ConnectionString + "\n" + string.Concat(sections);
        }

        /// <summary>
        /// Builds one terminal section named PDA_ plus noPda, carrying store code, store name, port
        /// and the same terminal number; port is an object, so a number or any text, including an
        /// invalid one, can be written.
        /// </summary>
        public static string Section(string noPda, string cdStore, object port)
        {
            return "[PDA_" + noPda + "]\n매장코드=" + cdStore + "\n매장명=본점\n포트=" + port + "\nPDA번호=" + noPda + "\n";
        }

        [Fact]
        public void MainWindowHoldsOneListeningWindowPerTerminalAndClosingItStopsThem()
        {
            int port2 = ProgramRun.FreePort(), port3 = ProgramRun.FreePort();
            using (ProgramRun run = new ProgramRun("MART_PDA_SERVER.exe", Config(Section("02", "0001", port2), Section("03", "0001", port3))))
            {
                // Waits for the start text in terminal 03's log before the checks below run.
                Assert.True(ProgramRun.WaitFor(() => run.Log("03").Contains("서버시작")));
                Assert.Contains("[포트]" + port2, run.Log("02"));
                Assert.True(ProgramRun.Listening(port2) && ProgramRun.Listening(port3));
                string windows = ProgramRun.Windows();
                // Every name must appear in double quotes in the window text list: the main title,
                // one window per terminal, and each terminal's port and number.
                foreach (string name in new[] { "MART PDA SERVER", "PDA #02", "PDA #03", port2.ToString(), port3.ToString(), "02", "03" })
                    Assert.Contains("\"" + name + "\"", windows);

                // Closing the main window must end the process, free both ports and write the stop
                // text to each terminal's log.
                ProgramRun.Close("MART PDA SERVER");
                Assert.True(ProgramRun.WaitFor(() => !run.IsRunning("MART_PDA_SERVER.exe")));
                Assert.False(ProgramRun.Listening(port2) || ProgramRun.Listening(port3));
                Assert.Contains("서버종료", run.Log("02"));
                Assert.Contains("서버종료", run.Log("03"));
            }
        }

        [Theory]
        [InlineData("", "free")]
        [InlineData("0001", "4O00")]
        [InlineData("0001", "taken")]
        public void BadSectionShowsMessageAndDoesNotServe(string cdStore, string port)
        {
            // A listener held open through the test gives the "taken" case a port already in use.
            TcpListener taken = new TcpListener(IPAddress.Any, ProgramRun.FreePort());
            taken.Start();
            int free = ProgramRun.FreePort();
            // Picks the configured port per case: "free" uses the unused port, "taken" uses the
            // held listener's port, and anything else is written as given, so "4O00", with a
            // letter O, is not a number.
            string configPort = port == "free" ? free.ToString() : port == "taken" ? ((IPEndPoint)taken.LocalEndpoint).Port.ToString() : port;
            using (ProgramRun run = new ProgramRun("MART_PDA_SERVER.exe", Config(Section("02", cdStore, configPort))))
            {
                // Each bad section, whether an empty store code, a non-numeric port or a busy
                // port, must bring up a message with an OK button.
                Assert.True(ProgramRun.WaitFor(() => ProgramRun.Windows().Contains("\"OK\"")));
                Assert.DoesNotContain("서버시작", run.Log("02"));
                // In the "free" case this is the configured port, so the server must not be
                // listening on it.
                Assert.False(ProgramRun.Listening(free));
            }
            taken.Stop();
        }

        [Fact]
        public void TerminalStartGetsServerTimeAndIsLogged()
        {
            int port = ProgramRun.FreePort();
            using (ProgramRun run = new ProgramRun("MART_PDA_SERVER.exe", Config(Section("02", "0001", port))))
            using (Terminal terminal = new Terminal(port))
            {
                // Two start messages are sent: the download one carrying terminal 02 and the
                // current minute, and the framed upload [START]. Each must be answered with the
                // server time.
                foreach (string start in new[] { "[DOWNLOAD][START][NOPDA]02†" + DateTime.Now.ToString("yyyyMMddHHmm"), Terminal.Upload("[START]") })
                {
                    string reply = terminal.Request(start);
                    Assert.StartsWith("[DATETIME]", reply);
                    // "[DATETIME]" is 10 characters long, so Substring(10) leaves the 14 digits of
                    // the yyyyMMddHHmmss stamp.
                    DateTime sent = DateTime.ParseExact(reply.Substring(10), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    // A one-minute margin on either side allows for the two clocks being read at
                    // slightly different moments.
                    Assert.InRange(sent, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                }
                Assert.True(ProgramRun.WaitFor(() => run.Log("02").Contains("[업로드]시작")));
                Assert.Contains("[다운로드]시작", run.Log("02"));
            }
        }

        [Fact]
        public void UploadWithoutEndMarkerIsAskedAgain()
        {
            int port = ProgramRun.FreePort();
            using (ProgramRun run = new ProgramRun("MART_PDA_SERVER.exe", Config(Section("02", "0001", port))))
            using (Terminal terminal = new Terminal(port))
            {
                // An upload frame that opens with º but never sends the closing № must be answered
                // with [RESEND].
                Assert.Equal("[RESEND]", terminal.Request("[UPLOAD]º[INPUTGOODS]ROWCOUNT=1"));
            }
        }

        [Fact]
        public void TerminalIsServedAgainAfterManyReconnects()
        {
            int port = ProgramRun.FreePort();
            using (ProgramRun run = new ProgramRun("MART_PDA_SERVER.exe", Config(Section("02", "0001", port))))
            {
                // Runs sixty connect, request and close cycles in a row; every one must still get
                // a [DATETIME] reply.
                for (int i = 0; i < 60; i++)
                    using (Terminal terminal = new Terminal(port))
                        Assert.StartsWith("[DATETIME]", terminal.Request("[DOWNLOAD][START][NOPDA]02†202612141130"));
            }
        }

        [Fact]
        public void LogGridShowsEventsOnlyWhileTickedKeepsTwentyAndClears()
        {
            int port = ProgramRun.FreePort();
            // The form is created in this process, so the config is written to the test's own base
            // directory as config.ini.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini"), Config(Section("02", "0001", port)));
            using (Pda02Form form = new Pda02Form())
            {
                form.Show();
                CheckBox view = (CheckBox)form.Controls.Find("viewGridCheckBox", true)[0];
                DataGridView grid = (DataGridView)form.Controls.Find("dataGridView", true)[0];
                // The form lives on the test thread, so pending messages are pumped before the row
                // count is read.
                Func<int> shown = () => { Application.DoEvents(); return grid.Rows.Count; };
                string logFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LOG_DATA");
                // Removing old log files makes the count from logged start at zero.
                if (Directory.Exists(logFolder)) Directory.Delete(logFolder, true);
                // Counts the download start text across all log files: splitting on it yields one
                // more part than there are occurrences.
                Func<int> logged = () => Directory.GetFiles(logFolder).Sum(f => File.ReadAllText(f).Split(new[] { "[다운로드]시작" }, StringSplitOptions.None).Length - 1);
                using (Terminal terminal = new Terminal(port))
                {
                    // Pumps the form's messages while Receive polls, in place of the default
                    // sleep.
                    terminal.WhileWaiting = () => Application.DoEvents();
                    terminal.Request("[DOWNLOAD][START][NOPDA]02†202612141130");
                    // While the view box is unticked, the grid must stay empty through the short
                    // wait even though the request is logged.
                    Assert.False(ProgramRun.WaitFor(() => shown() > 0, 2));
                    view.Checked = true;
                    for (int i = 1; i <= 22; i++)
                    {
                        terminal.Request("[DOWNLOAD][START][NOPDA]02†202612141130");
                        // The grid keeps at most 20 rows, while the files log every event plus the
                        // one sent before ticking: at i = 22 the grid shows 20 rows and the files
                        // hold 23 entries.
                        Assert.True(ProgramRun.WaitFor(() => shown() == Math.Min(i, 20) && logged() == i + 1, 5));
                    }
                    // Row 19, the twentieth row, must hold the download start text in its fourth
                    // cell.
                    Assert.Equal("[다운로드]시작", grid.Rows[19].Cells[3].Value);
                    ((Button)form.Controls.Find("clearButton", true)[0]).PerformClick();
                    Assert.Equal(0, shown());
                }
                form.Close();
            }
        }
    }
}
