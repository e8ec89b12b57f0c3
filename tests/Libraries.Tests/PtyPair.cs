/*
 * Starts socat with two raw pseudo-terminals whose links sit in a new temporary folder, and gives
 * the tests their paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Libraries.Tests
{
    /// <summary>Two linked pseudo-terminals made by socat in a temporary folder.</summary>
    internal sealed class PtyPair : IDisposable
    {
        private readonly Process _socat;
        private readonly string _folder;

        public string HostPort { get; }
        public string DevicePort { get; }

        public PtyPair()
        {
            _folder = Directory.CreateTempSubdirectory("pixelpoi-pty").FullName;
            HostPort = Path.Combine(_folder, "host");
            DevicePort = Path.Combine(_folder, "device");
            // raw and echo=0 pass bytes through unchanged with nothing echoed back, which binary
            // frames need.
            _socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={HostPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            var watch = Stopwatch.StartNew();
            // The links appear after socat starts, so this polls every 20 ms and gives up after 5
            // seconds.
            while (!(File.Exists(HostPort) && File.Exists(DevicePort)))
            {
                if (watch.ElapsedMilliseconds > 5000)
                    throw new TimeoutException("socat made no pty pair");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Kill socat only while it runs, then wait for it and delete the folder along with its
            // links.
            if (!_socat.HasExited)
                _socat.Kill();
            _socat.WaitForExit();
            _socat.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
