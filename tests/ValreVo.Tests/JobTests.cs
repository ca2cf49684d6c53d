/*
 * Drives ValreVo's windows on the test thread. RS-232 tests put a socat pseudo-terminal between a
 * MainWin and the test's pipes. USB tests point USB_STANDIN_DEVICES at a TcpListener, so that
 * AppForm lists one board that connects to it, and the setup test runs Installer1 against scripts
 * named after the driver installers. WaitFor pumps window messages while a condition is awaited,
 * and ReceiveLine reads on a task so that pumping goes on while bytes arrive. Parallel runs are
 * switched off because the tests change process-wide environment variables and share
 * Application.OpenForms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValreVo.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Keeps the windows of this thread running until the condition holds.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            // Application.DoEvents runs the timers and posted calls of this thread's forms, which
            // nothing else does while the test thread waits; the final Assert turns a timeout into
            // a failure.
            while (!condition() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Reads bytes until a carriage return, while the windows keep running.
        /// </summary>
        private static string ReceiveLine(Stream stream, int seconds = 10)
        {
            // The blocking read runs on a pool task while WaitFor keeps this thread pumping; the
            // returned line keeps its carriage return, and at end of stream it holds whatever
            // arrived.
            Task<string> line = Task.Run(() =>
            {
                StringBuilder text = new StringBuilder();
                int next;
                while ((next = stream.ReadByte()) >= 0)
                {
                    text.Append((char)next);
                    if (next == '\r')
                    {
                        break;
                    }
                }
                return text.ToString();
            });
            WaitFor(() => line.IsCompleted, seconds);
            return line.Result;
        }

        private static void Send(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// Runs a test with an RS-232 window that has sent its first query to a device behind a
        /// pseudo-terminal: socat, on its standard input and output.
        /// </summary>
        private static void WithRs232Window(Action<MainWin, Process> test)
        {
            // A fresh name for each run means runs never share a link path.
            string tty = Path.Combine(Path.GetTempPath(), "ttyValreVoTest" + Guid.NewGuid().ToString("N"));
            // socat creates a raw pseudo-terminal reachable through the link and joins it to its
            // own standard input and output, which the test holds as the device's side.
            ProcessStartInfo start = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + tty + " STDIO");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process device = Process.Start(start))
            {
                try
                {
                    // The window must not try the port before socat has created the link.
                    WaitFor(() => File.Exists(tty));
                    // No AppForm is passed; the RS-232 path of MainWin does not use it.
                    MainWin win = new MainWin(null, tty, null);
                    win.Show();
                    // Receiving the first query shows that the port opened and the timer started
                    // before the test body runs.
                    Assert.Equal("?gui1\r", ReceiveLine(device.StandardOutput.BaseStream));
                    test(win, device);
                    win.Close();
                }
                finally
                {
                    // socat is killed even when the test fails, so the pseudo-terminal does not
                    // outlive the test.
                    device.Kill();
                }
            }
        }

        /// <summary>
        /// Mono shows a message box as a form of this type; each one is noted with whether it is
        /// on this thread, then closed.
        /// </summary>
        private static System.Windows.Forms.Timer CloseMessageBoxes(Dictionary<Form, bool> messages)
        {
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (sender, e) =>
            {
                // Boxes are matched by type name, and each is noted once, since a box already
                // recorded is skipped on later ticks.
                foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && !messages.ContainsKey(f)).ToList())
                {
                    // true means the box was created on this test thread, the one running the
                    // windows.
                    messages[message] = !message.InvokeRequired;
                    message.BeginInvoke((MethodInvoker)message.Close);
                }
            };
            closer.Start();
            return closer;
        }

        [Fact]
        public void Rs232PortThatCannotBeOpenedIsReportedAndItsWindowCloses()
        {
            Dictionary<Form, bool> messages = new Dictionary<Form, bool>();
            System.Windows.Forms.Timer closer = CloseMessageBoxes(messages);
            // The path names no existing device, so the open fails.
            MainWin win = new MainWin(null, Path.Combine(Path.GetTempPath(), "ttyValreVoMissing"), null);
            win.Show();
            WaitFor(() => win.IsDisposed);
            closer.Stop();
            // Exactly one message box appeared, and the window closed itself.
            Assert.Single(messages);
        }

        [Fact]
        public void Rs232WindowSendsTheQueryCycleAndParsesTheReplies()
        {
            WithRs232Window((win, device) =>
            {
                // Two replies arrive in one write, a ?GUI1 reply and a laser-1 power reply, and
                // the assertions read them back from MyMultiLaser and LaserA.
                Send(device.StandardInput.BaseStream, "\r?GUI1=0*0*2*1*2.10*1.4\r\r1.?LP=12.5\r");
                WaitFor(() => win.LaserA.LaserPower == 12.5);
                Assert.Equal(1, win.MyMultiLaser.LaserAType);
                Assert.Equal(2, win.MyMultiLaser.LaserBType);
                // The cycle has moved on to its second entry.
                Assert.Equal("?gui2\r", ReceiveLine(device.StandardOutput.BaseStream));
            });
        }

        [Fact]
        public void Rs232TellsTheUserOnceOnTheWindowsThreadThatTheConnectionWasLost()
        {
            WithRs232Window((win, device) =>
            {
                Stream commands = device.StandardOutput.BaseStream;
                // The state is forced past INITIALIZE without any reply being sent.
                win._STATE_0 = serialState.PERIODIC_QUERIES;

                Dictionary<Form, bool> messages = new Dictionary<Form, bool>();
                System.Windows.Forms.Timer closer = CloseMessageBoxes(messages);
                // The device never answers, so the test waits up to 30 seconds for a message box
                // to appear.
                WaitFor(() => messages.Count > 0, 30);
                Assert.Equal("?gui2\r", ReceiveLine(commands));
                Assert.Equal("?bpt\r", ReceiveLine(commands, 30));
                // A single value of true means one box, shown on the windows' thread.
                Assert.Equal(new[] { true }, messages.Values);
                closer.Stop();
            });
        }

        private static MainWin OpenBoard(AppForm appForm, TcpListener board, out TcpClient connection)
        {
            ListBox boards = (ListBox)appForm.Controls.Find("usbList", true)[0];
            boards.SelectedIndex = 0;
            // The accept is started before the click so that the connection the new window makes
            // is taken up.
            Task<TcpClient> accepted = board.AcceptTcpClientAsync();
            ((Button)appForm.Controls.Find("usbOpenButton", true)[0]).PerformClick();
            WaitFor(() => accepted.IsCompleted);
            connection = accepted.Result;
            // This assumes only one window is open that has not been disposed.
            return Application.OpenForms.OfType<MainWin>().Single(win => !win.IsDisposed);
        }

        /// <summary>
        /// Runs a test with an AppForm that lists one board: a TcpListener standing in for it.
        /// </summary>
        private static void WithBoardListed(Action<AppForm, TcpListener> test)
        {
            // Port 0 lets the system pick a free port, and LocalEndpoint then gives the host:port
            // form that AllDevices parses.
            TcpListener board = new TcpListener(IPAddress.Loopback, 0);
            board.Start();
            // This is set before the AppForm is shown, because its Load handler reads the board
            // list.
            Environment.SetEnvironmentVariable("USB_STANDIN_DEVICES", board.LocalEndpoint.ToString());
            AppForm appForm = new AppForm();
            appForm.Show();
            try
            {
                test(appForm, board);
            }
            finally
            {
                appForm.Close();
                board.Stop();
                Environment.SetEnvironmentVariable("USB_STANDIN_DEVICES", null);
            }
        }

        [Fact]
        public void UsbWindowSendsCommandsParsesRepliesAndClosesWhenTheBoardIsLost()
        {
            WithBoardListed((appForm, board) =>
            {
                TcpClient connection;
                MainWin win = OpenBoard(appForm, board, out connection);
                Stream stream = connection.GetStream();
                Assert.Equal("?gui1\r", ReceiveLine(stream));
                Send(stream, "\r?BPT=31.5\r");
                // A ?BPT reply reaches MyMultiLaser.BPTemp through the USB path.
                WaitFor(() => win.MyMultiLaser.BPTemp == 31.5);

                // Closing the board's end of the connection must make the window close itself.
                connection.Close();
                WaitFor(() => win.IsDisposed);

                // Opening the same board again works only if it is no longer in AppForm's open
                // list.
                MainWin again = OpenBoard(appForm, board, out connection);
                Assert.NotSame(win, again);
                Assert.Equal("?gui1\r", ReceiveLine(connection.GetStream()));
                again.Close();
                connection.Close();
            });
        }

        [Fact]
        public void UsbGivesUpAnUnansweredCommandDuringPeriodicQueries()
        {
            WithBoardListed((appForm, board) =>
            {
                TcpClient connection;
                MainWin win = OpenBoard(appForm, board, out connection);
                Assert.Equal("?gui1\r", ReceiveLine(connection.GetStream()));
                // In periodic mode the unanswered ?gui1 must be given up, letting ?gui2 go out
                // within 30 seconds.
                win._STATE_0 = serialState.PERIODIC_QUERIES;
                Assert.Equal("?gui2\r", ReceiveLine(connection.GetStream(), 30));
                win.Close();
                connection.Close();
            });
        }

        private static void Install(string tdir)
        {
            Installer1 installer = new Installer1();
            installer.Context = new InstallContext();
            installer.Context.Parameters["tdir"] = tdir;
            installer.Install(new Hashtable());
        }

        [Fact]
        public void SetupRunsTheDriverInstallerForTheProcessor()
        {
            string tdir = Path.Combine(Path.GetTempPath(), "ValreVoSetup" + Guid.NewGuid().ToString("N"));
            string driverFolder = Path.Combine(tdir, "USB_Driver", "Jalrilia_MultiLaser");
            Directory.CreateDirectory(driverFolder);
            // Each script writes its own name to ran.txt in its working directory, and the
            // assertion reads that file from the driver folder.
            foreach (string name in new[] { "dpinst64.exe", "dpinstIA64.exe", "dpinst86.exe" })
            {
                File.WriteAllText(Path.Combine(driverFolder, name), "#!/bin/sh\necho " + name + " > ran.txt\n");
                Process.Start("chmod", "+x " + Path.Combine(driverFolder, name)).WaitForExit();
            }
            string path = Environment.GetEnvironmentVariable("PATH");
            // Each case lists PROCESSOR_ARCHITECTURE, PROCESSOR_ARCHITEW6432 and the expected
            // script. x86 with AMD64 in the second variable, as a 32-bit process on 64-bit Windows
            // sees them, must still pick dpinst64.exe, and with neither set dpinst86.exe is
            // chosen.
            string[][] cases =
            {
                new[] { "AMD64", null, "dpinst64.exe" },
                new[] { "IA64", null, "dpinstIA64.exe" },
                new[] { "x86", "AMD64", "dpinst64.exe" },
                new[] { null, null, "dpinst86.exe" },
            };
            try
            {
                // The driver folder leads PATH while the cases run.
                Environment.SetEnvironmentVariable("PATH", driverFolder + Path.PathSeparator + path);
                foreach (string[] c in cases)
                {
                    Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", c[0]);
                    Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", c[1]);
                    Install(tdir);
                    Assert.Equal(c[2], File.ReadAllText(Path.Combine(driverFolder, "ran.txt")).Trim());
                }
                Environment.SetEnvironmentVariable("PATH", path);
                // With PATH restored and a folder that holds no USB_Driver tree, Install must
                // throw InstallException.
                Assert.Throws<InstallException>(() => Install(Path.GetTempPath()));
            }
            finally
            {
                // All three variables are put back even when an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", null);
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", null);
                Directory.Delete(tdir, true);
            }
        }
    }
}
