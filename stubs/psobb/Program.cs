// Stand-in for the game client psobb.exe, which is a host program and is not rebuilt here.
// It says which account it was started for and the password that came with it
// (PSOCN_MULTI_USER / PSOCN_MULTI_PASS), on the console and in psobb-<process id>.log
// in its working folder, then exits.
using System;
using System.Diagnostics;
using System.IO;

static class Program
{
    static void Main()
    {
        string user = Environment.GetEnvironmentVariable("PSOCN_MULTI_USER");
        string pass = Environment.GetEnvironmentVariable("PSOCN_MULTI_PASS");
        string line = "psobb stand-in: account=" + (user ?? "") + " password=" + (string.IsNullOrEmpty(pass) ? "(none)" : pass);
        Console.WriteLine(line);
        File.WriteAllText("psobb-" + Process.GetCurrentProcess().Id + ".log", line + Environment.NewLine);
    }
}
