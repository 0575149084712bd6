/*
 * Starts the services program as a child dotnet process for one test. It listens on a free
 * loopback port and uses a fresh temporary copy of the data folder that sits next to
 * DeviceRun.Services. The constructor returns only after a TCP connection to the port succeeds, so
 * BaseUrl can be used at once. Stored reads what the service wrote into the data folder, and
 * Dispose ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ElneVik.Tests
{
    /// <summary>
    /// The services stand-in on a free port of 127.0.0.1, over a copy of its sample data folder.
    /// </summary>
    public sealed class ServicesRun : IDisposable
    {
        readonly Process process;

        public ServicesRun()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder.
            DataFolder = Path.Combine(Path.GetTempPath(), "elnevik-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(DeviceRun.Services), "data")))
                File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));

            // Port 0 asks the OS for a free port. The listener is stopped so the service can bind
            // that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + port;

            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{DeviceRun.Services}\" --urls {BaseUrl} --data \"{DataFolder}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // The empty handler and BeginOutputReadLine keep draining the redirected stdout, so
            // the child does not block on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            // 100 attempts 100 ms apart allow about 10 seconds for startup.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The services stand-in did not start");
        }

        public string BaseUrl { get; }
        public string DataFolder { get; }

        public string Stored(string name)
        {
            string path = Path.Combine(DataFolder, name + ".jsonl");
            // A name the service has never written to reads as "".
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
