/*
 * Created once and shared by every test in the Program collection. It makes a unique temp tree,
 * finds the stubs folder and points Program's paths and HTTPS at the tree. It then starts
 * server.py with python3 on a free port and waits up to about 10 seconds for the port to accept.
 * Parallel runs are disabled because all tests share Program's static state. Dispose ends the
 * checker thread, kills the server and deletes the temp tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Quatalio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quatalio.Tests
{
    /// <summary>
    /// Runs the stand-in server (stubs/server.py) on a temp root and points Program at it and at
    /// temp settings folders; ends the checker's thread when the tests are done.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly String Temp = Path.Combine(Path.GetTempPath(), "quatalio-tests-" + Guid.NewGuid().ToString("N"));
        public readonly String Root;
        public readonly String Stubs;
        public readonly String Url;
        private readonly Process _server;

        public ServerFixture()
        {
            Root = Directory.CreateDirectory(Path.Combine(Temp, "www")).FullName;
            // The loop walks up parent folders until stubs/server.py is found. TrimEnd drops a
            // trailing slash so that GetDirectoryName moves up one level.
            String dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "server.py"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            Stubs = Path.Combine(dir, "stubs");
            Program.appPath = Directory.CreateDirectory(Path.Combine(Temp, "app")).FullName;
            Program.userPath = Directory.CreateDirectory(Path.Combine(Temp, "user")).FullName;
            Program.logLevel = 5;
            int port = FreePort();
            _server = Process.Start(new ProcessStartInfo("python3", Path.Combine(Stubs, "server.py") + " " + port + " " + Root) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The server's output is read and discarded, so it never blocks on a full pipe.
            _server.OutputDataReceived += (s, e) => { };
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            Url = "http://127.0.0.1:" + port + "/";
            Program.HTTPS = Url;
            // The loop makes 100 tries 100 ms apart. If the port never opens, the constructor
            // returns anyway.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public static int FreePort()
        {
            // Port 0 asks the system for a free port, which is released at once for the caller to
            // use.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs the message loop until the condition holds (60 s at most).</summary>
        public static void Pump(Func<bool> until)
        {
            // done keeps the last result of the condition, so the assertion reports a timeout only
            // when the condition never held.
            DateTime end = DateTime.Now.AddSeconds(60);
            bool done;
            while (!(done = until()) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done, "timed out");
        }

        public static Object Field(Object obj, String name)
        {
            // Reads a private instance field by reflection; the tests use it for _command, _thread
            // and msgbox_text.
            return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        public void Dispose()
        {
            // Terminate ends the checker's thread so it does not outlive the deleted temp tree.
            Program.checker.setCommand(ClientChecker.Command.Terminate);
            _server.Kill();
            Directory.Delete(Temp, true);
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ServerFixture> { }
}
