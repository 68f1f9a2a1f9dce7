/*
 * Holds helpers the tests share: the launcher's registry key under the current user, today's log
 * file, temporary folders, polling for the game's logs, and driving the picker from the message
 * loop's idle event. LoopbackServer serves a byte body that can be changed over HTTP, on a free
 * loopback port and from a background thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// 注册表键、环境变量与日志文件为全局状态：测试不并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSOBBLauncher.Tests
{
    static class Shared
    {
        public const string SubKey = @"Software\SonicTeam\PSOBB";
        public const string Key = @"HKEY_CURRENT_USER\" + SubKey;

        public static void ClearKey()
        {
            // Passing false means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(SubKey, false);
        }

        public static string LogText()
        {
            // Builds a Log folder and daily file name matching WriteLog.Log's. A missing file
            // gives "".
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public static string NewDir()
        {
            // A GUID name keeps each folder new and empty.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // 等待 psobb.exe 替身在 dir 中留下的记录（每个实例一个 psobb-*.log）
        public static string WaitForGame(string dir, params string[] lines)
        {
            string text = "";
            // Polls every 100 ms for at most 200 rounds, about 20 s, and stops once every expected
            // line appears in the combined text. On timeout it returns whatever it read, so the
            // assertions show that content. With no lines given, it returns "" straight away.
            for (int i = 0; i < 200 && !lines.All(text.Contains); ++i)
            {
                Thread.Sleep(100);
                // A log that is still being written can throw IOException; that round is skipped
                // and the read is retried.
                try { text = string.Concat(Directory.GetFiles(dir, "psobb-*.log").Select(File.ReadAllText)); } catch (IOException) { }
            }
            return text;
        }

        public static void ClearGameLogs(string dir)
        {
            // Removes every game log in dir so that leftovers cannot satisfy WaitForGame.
            foreach (string file in Directory.GetFiles(dir, "psobb-*.log")) File.Delete(file);
        }

        // 窗口显示后（消息循环空闲时）执行一次 act
        public static void WhenShown(Action<Form> act)
        {
            EventHandler idle = null;
            // Only a visible AccountPickerForm counts. Until one is shown, the handler returns and
            // stays attached.
            idle = (s, e) =>
            {
                Form f = Application.OpenForms.OfType<AccountPickerForm>().FirstOrDefault(x => x.Visible);
                if (f == null) return;
                // The handler detaches before act runs, so act is invoked only once, even if it
                // closes the form or pumps messages.
                Application.Idle -= idle;
                act(f);
            };
            Application.Idle += idle;
        }

        public static void Press(Form f, string text)
        {
            // Matches the translated caption, so the same Chinese key works under any UI culture.
            // Single throws if no button, or more than one, carries that text.
            f.Controls.OfType<Button>().Single(b => b.Text == I18N.T(text)).PerformClick();
        }
    }

    // 127.0.0.1 上的小型 HTTP 服务：返回 Body，HEAD 只给长度与修改时间
    sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// A fixed UTC time sent as Last-Modified, which tests compare against.
        /// </summary>
        public static readonly DateTime Modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        /// <summary>
        /// Body is read on each request, so a test can swap it between calls.
        /// </summary>
        public byte[] Body = new byte[0];

        public LoopbackServer()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread keeps the serving loop from holding the test process open.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system choose a free port, which is read and then released.
            // Tests also aim requests at such a port, with nothing listening, to make them fail.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = listener.GetContext();
                    c.Response.ContentLength64 = Body.Length;
                    // The "r" format writes the RFC 1123 date form that HTTP uses.
                    c.Response.Headers.Set("Last-Modified", Modified.ToString("r"));
                    // A HEAD request gets the length and time but no body.
                    if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(Body, 0, Body.Length);
                    c.Response.Close();
                }
            }
            catch (Exception) { } // 服务已停止
        }

        /// <summary>
        /// Closing the listener makes GetContext throw, which ends Serve.
        /// </summary>
        public void Dispose() { listener.Close(); }
    }
}
