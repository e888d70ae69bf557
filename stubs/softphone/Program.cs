// Stand-in for the softphone program that SoftwarephoneLauncher starts: prints the command line it
// got after its process id (and appends it to the file named by SOFTPHONE_LOG, when set), then runs until it is stopped.
using System;
using System.IO;
using System.Threading;

static class Program
{
    static void Main()
    {
        string[] args = Environment.GetCommandLineArgs();
        string line = System.Diagnostics.Process.GetCurrentProcess().Id + ": " + string.Join(" ", args, 1, args.Length - 1);
        Console.WriteLine(line);
        string log = Environment.GetEnvironmentVariable("SOFTPHONE_LOG");
        if (!string.IsNullOrEmpty(log))
            File.AppendAllText(log, line + Environment.NewLine);
        Thread.Sleep(Timeout.Infinite);
    }
}
