/*
 * Runs one of two installer programs given on the command line and waits for it to finish: the
 * second on a 64-bit OS, the first otherwise. Any failure prints the working directory, the error
 * and both paths, then waits for a key.
 */
using System;

namespace CustomRunner
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Both paths are required even though only one is run; with fewer than two arguments
            // it shows usage and exits.
            if (args.Length < 2)
            {
                Console.WriteLine("Using:" +
                                  "\nCustomRunner.exe [x86 version] [x64 version]");
                Console.ReadKey();
                return;
            }

            string x86 = args[0];
            string x64 = args[1];

            try
            {
                // Relative installer paths then resolve against this executable's folder, not the
                // caller's directory.
                System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(
                    System.Reflection.Assembly.GetEntryAssembly().Location));

                Console.WriteLine("Installation of the device driver...");

                System.Diagnostics.Process p;
                // This tests the OS bitness, so a 32-bit process on 64-bit Windows still starts
                // the x64 installer.
                if (Environment.Is64BitOperatingSystem)
                    p = System.Diagnostics.Process.Start(x64, "/SW /SE");
                else
                {
                    p = System.Diagnostics.Process.Start(x86, "/SW /SE");
                }
                // Blocks until the installer exits; its exit code is not checked.
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred during the installation of the device driver!");
                Console.WriteLine(System.IO.Directory.GetCurrentDirectory());
                Console.WriteLine(ex.Message);
                Console.WriteLine(x86);
                Console.WriteLine(x64);
                Console.WriteLine("Press any key...");
                Console.ReadKey();
            }
        }
    }
}
