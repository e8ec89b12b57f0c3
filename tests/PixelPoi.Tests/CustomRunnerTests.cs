/*
 * Runs CustomRunner.exe under mono with an x86 script and an x64 script, and checks from the
 * output that the x64 script ran with the silent switches.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PixelPoi.Tests
{
    public class CustomRunnerTests
    {
        [Fact]
        public void RunsTheX64InstallerFromItsOwnFolderWithTheSilentSwitches()
        {
            string folder = System.AppDomain.CurrentDomain.BaseDirectory;
            // The working directory is the temp folder, so the scripts can only be found next to
            // the runner.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "CustomRunner.exe") + "\" install-x86.sh install-x64.sh")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetTempPath(),
            };

            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe can't stall the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Assert.Contains("Installation of the device driver...", output);
                Assert.Contains("Driver installer stand-in (x64) ran with switches: /SW /SE", output);
                Assert.DoesNotContain("error occurred", output);
            }
        }
    }
}
