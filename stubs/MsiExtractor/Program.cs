// Stand-in for ValtaLor.MsiExtractor.exe: for each pair of arguments, an MSI and a folder, it extracts the MSI's
// files into the folder by handing on to msiextract (Debian's msitools).
using System;
using System.Diagnostics;
using System.IO;

namespace ValtaLor.MsiExtractor
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var failed = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                Directory.CreateDirectory(args[i + 1]);
                var start = new ProcessStartInfo("msiextract", $"-C \"{args[i + 1]}\" \"{args[i]}\"") { UseShellExecute = false, RedirectStandardOutput = true };
                using (var process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        Console.Error.WriteLine($"Extracting {args[i]} failed ({process.ExitCode}).");
                        failed++;
                    }
                }
            }
            return failed;
        }
    }
}
