/*
 * Checks ToolUtil against the current user's registry, a LoopbackServer on a free port, and local
 * temporary files. It covers registry defaults and the addresses Check_Reg forces back, reading
 * and writing values, domain and IP handling in URLs, and path and URL joining. It also covers
 * remote size, time and SHA-256 comparisons, size formatting, list-file parsing, and building a
 * control region from a bitmap. Failure cases use an unused loopback port or a missing file and
 * expect null, false or a fixed message.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using ToolUtils;
using Xunit;

namespace PSOBBLauncher.Tests
{
    public class ToolUtilTests
    {
        [Fact]
        public void CheckReg_CreatesDefaults_KeepsUserValues_ResetsAddresses()
        {
            Shared.ClearKey();
            ToolUtil.Check_Reg();
            // Every public static field ending in _Regkey or _KEY is taken as a value name that
            // Check_Reg must create.
            var names = typeof(ToolUtil).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.Name.EndsWith("_Regkey") || f.Name.EndsWith("_KEY")).Select(f => (string)f.GetValue(null)).ToList();
            // Mono's registry drops an empty binary value: the empty Password default is not seen here
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Shared.SubKey))
                Assert.Equal(new[] { "Password" }, names.Except(key.GetValueNames()));
            Assert.Equal(Enumerable.Repeat("空", 10), (string[])Registry.GetValue(Shared.Key, "ACCOUNTS", null));
            Assert.Equal(1000, Registry.GetValue(Shared.Key, "HUDScale", null));

            // A user value and four address values are changed and Check_Reg runs again. HUDScale
            // must be kept, while the addresses return to ToolUtil's constants.
            Registry.SetValue(Shared.Key, "HUDScale", 500, RegistryValueKind.DWord);
            foreach (string name in new[] { "BILLING_SITE", "UpdateADDRESS", "WEBSITE_OFFICIAL", "WEBSITE_REG" })
                Registry.SetValue(Shared.Key, name, "http://changed.invalid/");
            ToolUtil.Check_Reg();
            Assert.Equal(500, Registry.GetValue(Shared.Key, "HUDScale", null));
            Assert.Equal(ToolUtil.Website, ToolUtil.GetRegistryValue(Shared.SubKey, "BILLING_SITE"));
            Assert.Equal(ToolUtil.Website_update, ToolUtil.GetRegistryValue(Shared.SubKey, "UpdateADDRESS"));
            Assert.Equal(ToolUtil.Website, ToolUtil.GetRegistryValue(Shared.SubKey, "WEBSITE_OFFICIAL"));
            Assert.Equal(ToolUtil.Website_reg, ToolUtil.GetRegistryValue(Shared.SubKey, "WEBSITE_REG"));
        }

        [Fact]
        public void Registry_WritesAndReadsBack()
        {
            ToolUtil.SetRegistryKey("HKEY_CURRENT_USER", Shared.SubKey, "TestValue", "v1", RegistryValueKind.String);
            Assert.Equal("v1", ToolUtil.GetRegistryValue(Shared.SubKey, "TestValue"));
            // A missing value and a missing key both give null.
            Assert.Null(ToolUtil.GetRegistryValue(Shared.SubKey, "NoSuchValue"));
            Assert.Null(ToolUtil.GetRegistryValue(@"Software\NoSuchKey\Here", "TestValue"));
            // The hive name maps to a fixed handle value, and an unknown name gives a different
            // fixed value instead of failing.
            Assert.Equal(new IntPtr(-2147483647), ToolUtil.TransferKeyName("HKEY_CURRENT_USER"));
            Assert.Equal(new IntPtr(-2147483646), ToolUtil.TransferKeyName("unknown"));
        }

        [Fact]
        public void Domain_ExtractResolveReplace()
        {
            // ExtractDomain drops the scheme, port and path. Text that is not a URL gives null.
            Assert.Equal("files.example", ToolUtil.ExtractDomain("http://files.example:8080/a/b.txt"));
            Assert.Null(ToolUtil.ExtractDomain("not a url"));
            Assert.Equal("127.0.0.1", ToolUtil.ResolveDomainToIP("localhost"));
            Assert.Null(ToolUtil.ResolveDomainToIP(" "));
            // Only the host is replaced; the port and path stay.
            Assert.Equal("http://127.0.0.1:88/update/", ToolUtil.ReplaceDomainWithIP("http://localhost:88/update/", "127.0.0.1"));
        }

        [Fact]
        public void Combine_UrlsPathsAndLastFolder()
        {
            // URL bases are joined with one slash, whether or not the base already ends in one.
            Assert.Equal("http://h/u/f.txt", ToolUtil.SafeCombine("http://h/u/", "f.txt"));
            Assert.Equal("https://h/u/f.txt", ToolUtil.SafeCombine("https://h/u", "f.txt"));
            string rooted = Path.GetFullPath("f.txt");
            // A rooted second path is returned as is, and a blank name gives "".
            Assert.Equal(rooted, ToolUtil.SafeCombine("base", rooted));
            Assert.Equal(Path.Combine("base", "f.txt"), ToolUtil.SafeCombine("base", "f.txt"));
            Assert.Equal("", ToolUtil.SafeCombine("base", " "));
            var list = new[] { "new.zip", " " };
            // The list form takes the entry at the given index, with the base trimmed. A blank
            // entry or an index past the end gives "".
            Assert.Equal(Path.Combine("base", "new.zip"), ToolUtil.SafeCombine(" base ", list, 0));
            Assert.Equal("", ToolUtil.SafeCombine("base", list, 1));
            Assert.Equal("", ToolUtil.SafeCombine("base", list, 2));
            // Returns the name of the folder that holds the file.
            Assert.Equal("game", ToolUtil.GetLastFolder(Path.Combine("root", "game", "psobb.exe")));
        }

        [Fact]
        public void RemoteFile_SizeAndTime()
        {
            string local = Path.Combine(Shared.NewDir(), "local.bin");
            File.WriteAllBytes(local, new byte[2048]);
            using (var server = new LoopbackServer { Body = new byte[2048] })
            {
                // 2048 bytes is 2048 / 1024, which formats as 2.00 KB.
                Assert.Equal("2.00 KB", ToolUtil.GetInfo(server.Url + "f"));
                Assert.Equal("2.00 KB", ToolUtil.GetFileSizeFromWeb(server.Url + "f"));
                DateTime time;
                // The sizes match, so the result is true and time is the served Last-Modified.
                // Once the body shrinks to 10 bytes, the sizes differ and the result is false.
                Assert.True(ToolUtil.CompareFileSizeAndTime(local, server.Url + "f", out time));
                Assert.Equal(LoopbackServer.Modified, time.ToUniversalTime());
                server.Body = new byte[10];
                Assert.False(ToolUtil.CompareFileSizeAndTime(local, server.Url + "f", out time));
            }
            // With no server on the port the size is "未知", and GetInfo on a bare file name gives
            // its failure text.
            Assert.Equal("未知", ToolUtil.GetFileSizeFromWeb("http://127.0.0.1:" + LoopbackServer.FreePort() + "/f"));
            Assert.Equal("获取文件大小失败", ToolUtil.GetInfo("file.bin"));
        }

        [Fact]
        public void FileSize_Thresholds()
        {
            // A negative size gives "0", and anything below 1024 stays in bytes. 1024 gives 1.00
            // KB, 1572864 = 1.5 × 1048576 gives 1.50 MB, and 1073741824 = 1024³ gives 1.00 GB.
            // Formatting the expectations with string.Format keeps the current culture's decimal
            // separator.
            Assert.Equal("0", ToolUtil.GetFileSize(-1));
            Assert.Equal(string.Format("{0:0.00} bytes", 1023), ToolUtil.GetFileSize(1023));
            Assert.Equal(string.Format("{0:0.00} KB", 1.0), ToolUtil.GetFileSize(1024));
            Assert.Equal(string.Format("{0:0.00} MB", 1.5), ToolUtil.GetFileSize(1572864));
            Assert.Equal(string.Format("{0:0.00} GB", 1.0), ToolUtil.GetFileSize(1073741824));
        }

        [Fact]
        public void Sha256_ComparesLocalWithRemote()
        {
            string local = Path.Combine(Shared.NewDir(), "data.bin");
            File.WriteAllText(local, "same content");
            using (var server = new LoopbackServer { Body = Encoding.UTF8.GetBytes("same content") })
            {
                // Identical bytes give true, different bytes give false, and an unreachable URL
                // gives false.
                Assert.True(ToolUtil.CompareFilesBySha256(local, server.Url + "data.bin"));
                server.Body = Encoding.UTF8.GetBytes("other content");
                Assert.False(ToolUtil.CompareFilesBySha256(local, server.Url + "data.bin"));
            }
            Assert.False(ToolUtil.CompareFilesBySha256(local, "http://127.0.0.1:" + LoopbackServer.FreePort() + "/data.bin"));
        }

        [Fact]
        public void ListFile_LocalAndHttp()
        {
            // The file is GB18030 text with CRLF line ends. Comment lines (including one after
            // leading spaces), blank lines and whitespace-only lines must be dropped, and the
            // quotes around the first entry removed.
            byte[] text = Encoding.GetEncoding("GB18030").GetBytes("# 注释\r\n\r\n   \r\n\"服务器一\"\r\n  # 也是注释\r\nlist.txt\r\n");
            string local = Path.Combine(Shared.NewDir(), "list.txt");
            File.WriteAllBytes(local, text);
            var expected = new[] { "服务器一", "list.txt" };
            Assert.Equal(expected, ToolUtil.ConvertTxtToDataSet(local, true));
            using (var server = new LoopbackServer { Body = text })
                Assert.Equal(expected, ToolUtil.ConvertTxtToDataSet(server.Url + "list.txt", true));
            // A missing file, an empty path and an unreachable URL all give null.
            Assert.Null(ToolUtil.ConvertTxtToDataSet(local + ".missing", true));
            Assert.Null(ToolUtil.ConvertTxtToDataSet("", true));
            Assert.Null(ToolUtil.ConvertTxtToDataSet("http://127.0.0.1:" + LoopbackServer.FreePort() + "/list.txt", true));
        }

        [Fact]
        public void Shape_CoversThePixelsUnlikeTheFirst()
        {
            // A 5×3 bitmap whose red pixels differ from the white top-left pixel.
            using (var bmp = new Bitmap(5, 3))
            {
                // The shape is indexed [y, x], with true marking red.
                bool[,] shape = { { false, true, true, false, true }, { false, false, false, false, false }, { true, false, true, true, true } };
                for (int y = 0; y < 3; ++y)
                    for (int x = 0; x < 5; ++x)
                        bmp.SetPixel(x, y, shape[y, x] ? Color.Red : Color.White);
                using (var control = new Control())
                {
                    ToolUtil.ControlTrans(control, bmp);
                    for (int y = 0; y < 3; ++y)
                        for (int x = 0; x < 5; ++x)
                            Assert.True(shape[y, x] == control.Region.IsVisible(x + 0.5f, y + 0.5f), x + "," + y);
                    Region before = control.Region;
                    // A null bitmap leaves the control's existing Region object in place.
                    ToolUtil.ControlTrans(control, null);
                    Assert.Same(before, control.Region);
                }
            }
        }
    }
}
