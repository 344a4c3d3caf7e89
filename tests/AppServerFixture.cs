namespace KNmEtsenBD.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Runs the stand-in app server (stubs/AppServer) under Mono on a free port of localhost and
    /// keeps the lines it prints, one per call.
    /// </summary>
    public sealed class AppServerFixture : IDisposable
    {
        static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");

        readonly List<string> log = new List<string>();
        Process process;

        public AppServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public string Port { get; }

        void Start()
        {
            process = Process.Start(new ProcessStartInfo("mono", Exe + " " + Port) { RedirectStandardInput = true, RedirectStandardOutput = true });
            StreamReader output = process.StandardOutput;
            if (output.ReadLine() == null)
            {
                throw new InvalidOperationException("the stand-in app server did not start");
            }
            new Thread(() =>
            {
                string line;
                while ((line = output.ReadLine()) != null)
                {
                    lock (log) log.Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Kills the server and starts it again on the same port, dropping every session.</summary>
        public void Restart()
        {
            process.Kill();
            process.WaitForExit();
            Start();
        }

        /// <summary>
        /// Runs call while the server process is stopped, so that its requests are answered only
        /// after the client's timeout, as on a slow server.
        /// </summary>
        public void WhilePaused(Action call)
        {
            Process.Start("kill", "-STOP " + process.Id).WaitForExit();
            try
            {
                call();
            }
            finally
            {
                Process.Start("kill", "-CONT " + process.Id).WaitForExit();
            }
        }

        /// <summary>Waits up to five seconds for the server to print a line that holds text.</summary>
        public bool Logged(string text)
        {
            for (int i = 0; i < 50; i++)
            {
                lock (log)
                {
                    if (log.Any(line => line.Contains(text))) return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
