/*
 * Copies the build output into a fresh temporary folder with a test config.ini, then launches an
 * executable from there under mono, forcing the IO mapping, disabled input method and a DISPLAY
 * that defaults to :99. Static helpers drive and inspect the GUI through xdotool, xwininfo and
 * Xlib, run external commands, poll conditions and probe TCP ports. Processes are found by their
 * command line containing the unique folder path, so Dispose kills everything started from that
 * copy, waits up to ten seconds for it to exit, then deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace MartPdaServer.Tests
{
    /// <summary>
    /// Runs MART_PDA_SERVER.exe or UPDATER_SERVER.exe as a user does: mono, MONO_IOMAP=all, the X
    /// display of the run (input method off, so typed keys reach text boxes under Xvfb), from a
    /// copy of the build folder with its own config.ini.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        /// <summary>
        /// Unique per run because of the GUID, which is what lets pgrep and pkill on this path pick
        /// out only this run's processes.
        /// </summary>
        public readonly string Folder;

        public static string BuildFolder
        {
            get
            {
                // Walks up from the test assembly's base directory, one parent at a time, until a
                // folder holding UPDATER_SERVER.exe is reached.
                string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
                while (!File.Exists(Path.Combine(dir, "UPDATER_SERVER.exe"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public ProgramRun(string config)
        {
            Folder = Path.Combine(Path.GetTempPath(), "martpda-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Only top-level files are copied. Any file whose name ends in config.ini is skipped,
            // so the text written next is the only config the program sees.
            foreach (string file in Directory.GetFiles(BuildFolder).Where(f => !f.EndsWith("config.ini")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(Folder, "config.ini"), config);
        }

        public ProgramRun(string exeName, string config) : this(config)
        {
            Start(exeName);
        }

        public void Start(string exeName)
        {
            // The full path is passed to mono, so it appears in the process command line that
            // IsRunning and Dispose match against.
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(Folder, exeName));
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_WINFORMS_XIM_STYLE"] = "disabled";
            // An inherited DISPLAY is kept; :99 is used only when none is set.
            if (string.IsNullOrEmpty(start.EnvironmentVariables["DISPLAY"])) start.EnvironmentVariables["DISPLAY"] = ":99";
            // The started process is not kept or waited on; callers check it through IsRunning or
            // WaitFor.
            Process.Start(start);
        }

        /// <summary>Every line the program wrote to its LOG_DATA files for terminal noPda.</summary>
        public string Log(string noPda)
        {
            string dir = Path.Combine(Folder, "LOG_DATA");
            if (!Directory.Exists(dir)) return "";
            // Joins the contents of every file named like PDA01_... for noPda "01", in the order
            // GetFiles returns them. A missing LOG_DATA folder gives an empty string.
            return string.Concat(Directory.GetFiles(dir, "PDA" + noPda + "_*").Select(File.ReadAllText));
        }

        public bool IsRunning(string exeName)
        {
            // pgrep prints a process id for each command line containing the path, so empty output
            // means none is running.
            return Run("pgrep", "-f " + Path.Combine(Folder, exeName)).Trim() != "";
        }

        /// <summary>The names of the windows on the display (xwininfo names each by its text).</summary>
        public static string Windows()
        {
            return Run("xwininfo", "-root -tree");
        }

        /// <summary>Types text and Enter into the window named windowName.</summary>
        public static void Type(string windowName, string text)
        {
            // The ^ and $ anchor the name pattern so only a window with exactly that title
            // matches. --sync waits until the focus has moved before typing starts.
            Run("xdotool", "search --name \"^" + windowName + "$\" windowfocus --sync");
            // Keys are sent 50 ms apart.
            Run("xdotool", "type --delay 50 \"" + text + "\"");
            PressEnter();
        }

        /// <summary>Presses Enter in the window that has the focus, a message box when one shows.</summary>
        public static void PressEnter()
        {
            Run("xdotool", "key Return");
        }

        [StructLayout(LayoutKind.Sequential, Size = 192)]
        struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display, window, message_type;
            public int format;
            public IntPtr data0;
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent message);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

        /// <summary>Asks the window named windowName to close, as a window manager's close button does.</summary>
        public static void Close(string windowName)
        {
            IntPtr display = XOpenDisplay(Environment.GetEnvironmentVariable("DISPLAY") ?? ":99");
            XClientMessageEvent message = new XClientMessageEvent();
            message.type = 33;
            // Takes the first window id xdotool prints. long.Parse throws if no window matched.
            message.window = new IntPtr(long.Parse(Run("xdotool", "search --name \"^" + windowName + "$\"").Split('\n')[0]));
            message.message_type = XInternAtom(display, "WM_PROTOCOLS", false);
            message.format = 32;
            message.data0 = XInternAtom(display, "WM_DELETE_WINDOW", false);
            // With an event mask of zero, Xlib delivers the event to the client that created the
            // window.
            XSendEvent(display, message.window, false, IntPtr.Zero, ref message);
            XCloseDisplay(display);
        }

        public static string Run(string fileName, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(fileName, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            if (string.IsNullOrEmpty(start.EnvironmentVariables["DISPLAY"])) start.EnvironmentVariables["DISPLAY"] = ":99";
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe from blocking the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            // The condition is checked at least once and then every 200 ms. The result is false
            // only after the deadline passes with it still failing.
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port. The listener is stopped again so the
            // program under test can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool Listening(int port)
        {
            try
            {
                // A completed connection counts as listening, and it is closed at once.
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Run("pkill", "-f " + Folder);
            WaitFor(() => Run("pgrep", "-f " + Folder).Trim() == "", 10);
            // An IOException is swallowed so a folder still in use does not fail the test; other
            // exceptions still propagate.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
