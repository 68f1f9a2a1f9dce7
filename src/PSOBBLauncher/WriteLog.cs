/*
 * Appends lines of the form "time [category] message" to a per-day UTF-8 file.
 */
using System;
using System.IO;

namespace PSOBBLauncher
{
    // 日志：每天一个文件，放在程序目录下的 Log 文件夹，写入失败时不抛出异常
    public static class WriteLog
    {
        static readonly object sync = new object();

        public static void Log(string category, string message)
        {
            try
            {
                // The lock serializes appends within the process. CreateDirectory is called every
                // time and does nothing if the folder already exists.
                lock (sync)
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    Directory.CreateDirectory(dir);
                    DateTime now = DateTime.Now;
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyy-MM-dd") + ".log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", now, category, message, Environment.NewLine),
                        System.Text.Encoding.UTF8);
                }
            }
            catch (Exception) { }
        }
    }
}
