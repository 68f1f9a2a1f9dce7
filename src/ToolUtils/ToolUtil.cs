/*
 * Static helpers for a game launcher. They read and write values under the current user's settings
 * key, fill in missing settings with defaults, and parse line-based text lists from a local file
 * or over HTTP. They also build a window region from an image, join URLs and paths, resolve host
 * names, and compare remote file sizes and SHA-256 hashes. Check_Reg is the main consumer of the
 * registry helpers: it makes sure the settings key exists, then calls GetRegistryValue for each
 * value-name field and writes a default through Microsoft.Win32.Registry.SetValue wherever null
 * comes back. The public static string fields hold the value names, the registry path pieces and
 * the web addresses those defaults use; none is readonly, so every caller shares and can change
 * them. Failures are mostly logged through the launcher's log helper and turned into null, -1 or a
 * fixed text, but several network helpers let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using System.Net;
using System.Drawing.Drawing2D;
using System.Threading;

namespace ToolUtils {
        /// <summary>
        /// Holds no instance state; the only state shared between calls is the public static
        /// fields, and nothing here synchronizes access to them.
        /// </summary>
        public static class ToolUtil {
            //注册表扩展------------------------------------------------------------------
            /// <summary>
            /// This Class objects to open the registry.
            /// </summary>
            [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

            /// <summary>
            /// This Class objects to create registry.
            /// </summary>
            [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern int RegCreateKeyEx(IntPtr hKey, string lpSubKey, int reserved, string type, int dwOptions, int REGSAM, IntPtr lpSecurityAttributes, out IntPtr phkResult, out int lpdwDisposition);

            /// <summary>
            /// This Class objects to disable registry reflection.
            /// </summary>
            [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern int RegDisableReflectionKey(IntPtr hKey);

            /// <summary>
            /// This Class objects to Enable registry reflection.
            /// </summary>
            [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern int RegEnableReflectionKey(IntPtr hKey);

            /// <summary>
            /// This Class objects to Query the registry.
            /// </summary>
            [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

            /// <summary>
            /// This Class objects to Set the registry.
            /// </summary>
            [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern int RegSetValueEx(IntPtr hKey, string lpValueName, uint unReserved, uint unType, byte[] lpData, uint dataCount);

            /// <summary>
            /// This Class objects to Close the registry.
            /// </summary>
            [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            private static extern int RegCloseKey(IntPtr hKey);
            
            /// <summary>
            /// This Class returns to object the keyname.
            /// </summary>
            private static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(-2147483648);
            /// <summary>
            /// The predefined hive handles are consecutive: each constant is one above the one
            /// before, starting from HKEY_CLASSES_ROOT's value, which is 0x80000000 sign-extended
            /// into an IntPtr.
            /// </summary>
            private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(-2147483647);
            private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(-2147483646);
            private static readonly IntPtr HKEY_USERS = new IntPtr(-2147483645);
            private static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(-2147483644);
            private static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(-2147483643);
            private static readonly IntPtr HKEY_DYN_DATA = new IntPtr(-2147483642);
            /// <summary>
            /// Matching is exact and case-sensitive. Any other text, including null (a switch on a
            /// null string goes to default) or "hkey_current_user" in lower case, yields
            /// HKEY_LOCAL_MACHINE, so a misspelt hive name targets the local machine rather than
            /// failing.
            /// </summary>
            public static IntPtr TransferKeyName(string keyName) {
                switch (keyName) {
                    case "HKEY_CLASSES_ROOT":
                        return HKEY_CLASSES_ROOT;
                    case "HKEY_CURRENT_USER":
                        return HKEY_CURRENT_USER;
                    case "HKEY_LOCAL_MACHINE":
                        return HKEY_LOCAL_MACHINE;
                    case "HKEY_USERS":
                        return HKEY_USERS;
                    case "HKEY_PERFORMANCE_DATA":
                        return HKEY_PERFORMANCE_DATA;
                    case "HKEY_CURRENT_CONFIG":
                        return HKEY_CURRENT_CONFIG;
                    case "HKEY_DYN_DATA":
                        return HKEY_DYN_DATA;
                    default:
                        return HKEY_LOCAL_MACHINE;
                }
            }
            /// <summary>
            /// This Class objects to write registry 64bit key.
            /// </summary>
            /// <param name="key">Name of the key. (Example. HKEY_LOCAL_MACHINE)</param>
            /// <param name="subKey">Name of the sub key. (Example. SOFTWARE\Microsoft\Windows\CurrentVersion\Telemetry)</param>
            /// <param name="name">Name of the name. (Example. TestKey)</param>
            /// <param name="value">The value of the name. (Example. TestValue)</param>
            public static int Set64BitRegistryKey(string key, string subKey, string name, string value) {
                //OptionCode - STANDARD_RIGHTS_ALL
                int OptionCode_StandardRightsAll = 2031616;

                //Option value
                int OptionCode_KEY_QUERY_VALUE = 1;
                // The individual KEY_* rights occupy the low six bits; OR-ed together they give
                // 63.
                int OptionCode_KEY_SET_VALUE = 2;
                int OptionCode_KEY_CREATE_SUB_KEY = 4;
                int OptionCode_KEY_ENUMERATE_SUB_KEYS = 8;
                int OptionCode_KEY_NOTIFY = 16;
                int OptionCode_KEY_CREATE_LINK = 32;
                // Kept out of the combined mask and OR-ed in only at the RegCreateKeyEx call.
                int OptionCode_KEY_WOW64_64KEY = 256;
                // Its bit, 0x100000, is cleared from the combined mask below whatever the other
                // flags contain.
                int OptionCode_DeleteKey = 1048576;

                // Passed as dwOptions, so the key is created with the default options.
                int OptionCode_NULL = 0;

                //OptionCode.
                //(STANDARD_RIGHTS_ALL | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK) & ~DeleteKey;
                int OptionCode_All_RegCreateKeyEx = (OptionCode_StandardRightsAll | OptionCode_KEY_QUERY_VALUE | OptionCode_KEY_SET_VALUE | OptionCode_KEY_CREATE_SUB_KEY | OptionCode_KEY_ENUMERATE_SUB_KEYS | OptionCode_KEY_NOTIFY | OptionCode_KEY_CREATE_LINK) & ~OptionCode_DeleteKey;

                // Holds a Win32 status code from the native calls; 0 means success, and -1 is
                // reserved for a caught managed exception so callers can tell the two kinds of
                // failure apart.
                int result = 0;
                //Write registry.
                try {
                    // Resolved through TransferKeyName, so an unrecognised hive name ends up
                    // writing under HKEY_LOCAL_MACHINE.
                    IntPtr key_ptr = TransferKeyName(key);

                    IntPtr registryKey = IntPtr.Zero;

                    int lpdwDisposition;

                    // The mask works out as (2031616 | 63) & ~1048576 = 983103, and adding the
                    // 64-bit view flag 256 gives 983359. That flag makes the call open the 64-bit
                    // registry view instead of a redirected one. The key is created if missing and
                    // opened if it already exists.
                    result = RegCreateKeyEx(key_ptr, subKey, 0, "", OptionCode_NULL, OptionCode_All_RegCreateKeyEx | OptionCode_KEY_WOW64_64KEY, IntPtr.Zero, out registryKey, out lpdwDisposition);
                    // A non-zero status is a Win32 error code. It is logged with the hive, subkey
                    // and code, and the method returns before any handle exists that would need
                    // closing.
                    if (result != 0) {
                        PSOBBLauncher.WriteLog.Log("Update Error - Registry", string.Format("无法注册键值 {0} - {1}: {2}!", key, subKey, result));
                        return result;
                    }

                    // Reflection is switched off on this key only around the value write and
                    // switched back on right after it; the return codes of both calls are not
                    // checked.
                    RegDisableReflectionKey(registryKey);

                    // Type 1 is REG_SZ, so this path always stores a string value whatever kind
                    // the caller passed to SetRegistryKey.
                    uint valueKind = 1;

                    // Encodes as UTF-16 little-endian to match the wide-character API that
                    // CharSet.Auto selects on Windows; the count passed below is exactly this
                    // array's length, for example "ab" gives 4 bytes.
                    byte[] valueData = Encoding.Unicode.GetBytes(value);

                    // The status of this call becomes the method's return value; the reflection
                    // and close calls after it do not change result.
                    result = RegSetValueEx(registryKey, name, 0, valueKind, valueData, (uint)valueData.Length);

                    RegEnableReflectionKey(registryKey);

                    // Closes the handle obtained from RegCreateKeyEx once the write and the
                    // reflection toggles are done; the close status is not checked.
                    RegCloseKey(registryKey);
                }
                catch (Exception ex) {
                    PSOBBLauncher.WriteLog.Log("Update Error - Registry", ex.ToString());
                    // -1 cannot collide with a Win32 error code, since those are non-negative, so
                    // callers can recognise it as a managed exception.
                    return -1;
                }
                return result;
            }
            /// <summary>
            /// This Class objects to write registry key.
            /// </summary>
            /// <param name="key">Name of the key. (Example. HKEY_LOCAL_MACHINE)</param>
            /// <param name="subKey">Name of the sub key. (Example. SOFTWARE\Microsoft\Windows\CurrentVersion\Telemetry)</param>
            /// <param name="name">Name of the name. (Example. TestKey)</param>
            /// <param name="value">The value of the name. (Example. TestValue)</param>
            /// <param name="valueKind">(Example. Microsoft.Win32.RegistryValueKind)</param>
            public static void SetRegistryKey(string key, string subKey, string name, string value, Microsoft.Win32.RegistryValueKind valueKind) {
                // IntPtr.Size is 8 only in a 64-bit process. There the native path writes into the
                // 64-bit view first, and a non-zero result only adds a log line; execution always
                // continues to the managed write.
                if(IntPtr.Size == 8) {
                    int result = Set64BitRegistryKey(key, subKey, name, value);

                    if(result != 0) PSOBBLauncher.WriteLog.Log("Update Error - Registry", string.Format("无法写入注册表 {0}\\{1}\\{2},return {3}", key, subKey, name, result));
                }

                try {
                    // The managed write runs in every process, so on 64-bit the value is written a
                    // second time, this time with the caller's valueKind. Registry.SetValue needs
                    // the hive name at the front of the combined path, e.g. "HKEY_CURRENT_USER" +
                    // "\\" + subKey; an unknown hive name throws and is logged.
                    Microsoft.Win32.Registry.SetValue(key + "\\" + subKey, name, value ,valueKind);
                }
                catch (Exception ex) {
                    PSOBBLauncher.WriteLog.Log("Update Error - Registry", ex.ToString());
                }
            }
            /// <summary>
            /// This Class objects to get right registry value.
            /// </summary>
            /// <param name="path">Name of the path. (Do NOT include are "HKEY_CURRENT_USER\")</param>
            /// <param name="key">Name of the key.</param>
            public static string GetRegistryValue(string path, string key) {
                // Declared outside the try so the finally block can close the key whether the read
                // returns a value, returns null or throws.
                Microsoft.Win32.RegistryKey regKey = null;
                try {
                    // 获取 HKEY_CURRENT_USER 中指定路径的子键
                    regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true); // 注意: OpenSubKey 的第二个参数 true 表示可写权限

                    // 如果注册表路径不存在，则直接返回 null
                    if (regKey == null) {
                        // A missing key and a missing value both give null, each with its own log
                        // line; Check_Reg reads null as "not yet set" and writes a default.
                        PSOBBLauncher.WriteLog.Log("Update Error - Registry", "注册表路径无效:" + path);
                        return null;
                    }

                    // 读取指定的值
                    object value = regKey.GetValue(key);
                    // value.ToString() gives readable text for string and number kinds, but
                    // MultiString and Binary values come back as their array type name. That text
                    // is still non-null, so such values still count as present to callers that
                    // only test for null.
                    if (value == null) {
                        PSOBBLauncher.WriteLog.Log("Update Error - Registry", "注册表值无效:" + key);
                        return null;
                    }

                    // 返回字符串形式的值
                    return value.ToString();
                }
                catch (Exception ex) {
                    // Any exception, such as a security or IO error while opening the key, is
                    // logged and reported as null; callers cannot tell this apart from a missing
                    // value.
                    PSOBBLauncher.WriteLog.Log("Update Error - Registry", ex.ToString());
                    return null;
                }
                finally {
                    // The null-conditional close covers the case where OpenSubKey returned null or
                    // threw before regKey was set.
                    regKey?.Close();
                }
            }
            //数值
            public static string MAINRegpath = @"HKEY_CURRENT_USER\";//主路径
            public static string PSOBBRegpath = @"Software\SonicTeam\PSOBB";//检查路径
            /// <summary>
            /// Each *_Regkey field below is a value name inside the PSOBBRegpath key; Check_Reg
            /// seeds each name it tests with a default when the read comes back null.
            /// </summary>
            public static string ACCOUNT_Regkey = @"ACCOUNT";//账号：自动登录

            public static string ACCOUNT_CHECK_Regkey = @"ACCOUNT_CHECK";//账号：自动登录启用与否

            public static string ACCOUNT_CTRL_Regkey = @"ACCOUNT_CTRL";//账户列表，已弃用

            public static string ACCOUNT_SEL_Regkey = @"ACCOUNT_SEL";//被选中的账户

            public static string ACCOUNTS_Regkey = @"ACCOUNTS";//保存了的账户

            public static string BILLING_SITE_Regkey = @"BILLING_SITE";//连接的官网
            public static string CLIENT_CODE_Regkey = @"CLIENT_CODE";//国家代码

            public static string CTRLBUF_Regkey = @"CTRLBUF";//控制缓存，已弃用

            public static string EXT0_Regkey = @"EXT0";//扩展0，应该是资料片，已弃用

            public static string FOCUS_SOUND_Regkey = @"FOCUS_SOUND";//后台声音

            public static string FONT_JPN_Regkey = @"FONT_JPN";//字体

            public static string FONT_SEL_Regkey = @"FONT_SEL";//选择字体

            public static string GRAPHICCTRL_Regkey = @"GRAPHICCTRL";//特殊效果，已弃用

            public static string HighResHUD_Regkey = @"HighResHUD";//高清HUD

            public static string INSTALL_Regkey = @"INSTALL";//√安装/界面位置，已弃用

            public static string OldCheck_Regkey = @"OldCheck";//非VIP检测

            public static string Password_Regkey = @"Password";//密码

            public static string PASSWORD_CHECK_Regkey = @"PASSWORD_CHECK";//自动登录：密码存储

            public static string PASSWORDS_Regkey = @"PASSWORDS";//密码组

            public static string D3D_SET_CELSHADER_Regkey = @"PATCH_D3D_CELSHADER_KEY";//效果-卡通问题

            public static string D3D_SET_DOF_Regkey = @"PATCH_D3D_DOF_KEY";//效果-景深

            public static string D3D_SET_HDR_Regkey = @"PATCH_D3D_HDR_KEY";//效果-强光

            public static string D3D_SET_MSAA_Regkey = @"PATCH_D3D_MSAA_KEY";//效果-多重采样抗锯齿

            public static string D3D_SET_SMAA_Regkey = @"PATCH_D3D_SMAA_KEY";//效果-增强消除锯齿

            public static string D3D_SET_SSAO_Regkey = @"PATCH_D3D_SSAO_KEY";//效果-环境光遮蔽

            public static string[] serverAddresses = {
                "dx.game-server.example",
                "lt.game-server.example",
                "t.game-server.example",
                "t2.game-server.example",
                "t3.game-server.example"
            };

            public static string HUDScale_Regkey = @"HUDScale";//HUD大小

            public static string GAMESET_DROP_ITEM_LABEL_KEY = @"PATCH_DROP_ITEM_LABEL";//UI HUD掉落物名称显示

            public static string GAMESET_LIST_WINDOW_HEIGHT_Regkey = @"PATCH_LIST_WINDOW_HEIGHT";//UI 大厅列表高度

            public static string GAMESET_FAST_WARP_Regkey = @"PATCH_FAST_WARP";//快速跳转地图

            public static string GAMESET_IME_Regkey = @"PATCH_IME";//√单人UI

            public static string GAMESET_MAG_VISIBLE_IN_PIONEER2_Regkey = @"PATCH_MAG_VISIBLE_IN_PIONEER2";//迷子在步行区出现

            public static string GAMESET_MONSTER_HP_BAR_Regkey = @"PATCH_MONSTER_HP_BAR";//显示怪物HP条
            public static string GAMESET_SHOP_Regkey = @"PATCH_SHOP";//对攻击比较低的职业-购入与商店

            public static string GAMESET_SKIP_INTRO_CREDITS_Regkey = @"PATCH_SKIP_INTRO_CREDITS";//跳过游戏开始演出

            public static string Resolution_Regkey = @"Resolution";//分辨率

            public static string SERVERCHOICE_Regkey = @"SERVERCHOICE";//服务器选择

            public static string SERVERSELECT_Regkey = @"SERVERSELECT";//服务器选择

            public static string SOUNDCTRL_Regkey = @"SOUNDCTRL";//音控

            public static string UpdateADDRESS_Regkey = @"UpdateADDRESS";//更新的链接

            public static string Volume_BGM_Regkey = @"Volume_BGM";//背景音乐音量

            public static string Volume_SFX_Regkey = @"Volume_SFX";//效果音量

            public static string WEBSITE_OFFICIAL_Regkey = @"WEBSITE_OFFICIAL";//官网链接

            public static string WEBSITE_REG_Regkey = @"WEBSITE_REG";//账户链接

            public static string WINDOW_MODE_Regkey = @"WINDOW_MODE";//窗口模式

            public static string WORD_WRAP_Regkey = @"WORD_WRAP";//游戏文本无缝换行
            /// <summary>
            /// Check_Reg forces BILLING_SITE and WEBSITE_OFFICIAL to this value on every run, so
            /// changing this field changes what ends up in the registry on the next call.
            /// </summary>
            public static string Website = "https://psobb-portal.example/";//网站
            /// <summary>
            /// Check_Reg forces WEBSITE_REG to this value on every run.
            /// </summary>
            public static string Website_reg = "https://psobb-portal.example/register.php";//账户链接
            public static string WebAddress = "https://psobb-portal.example/";//个人所有网站
            public static string WebAddress_reg = "https://psobb-portal.example/register.php";//账户网站
            public static string WebAddress_account = "https://psobb-portal.example/account.php";//账户管理
            public static string WebAddress_voice = "https://kook.top/INVITE_CODE";//语音频道
            /// <summary>
            /// Check_Reg forces UpdateADDRESS to this value on every run.
            /// </summary>
            public static string Website_update = "http://dx.game-server.example:88/update/";//更新地址
            public static string Website_update_app = "http://203.0.113.10:88/psobb/PSOBBupdate.exe";//更新地址
            public static string Website_setting_app = "http://203.0.113.10:88/psobb/PSOBBSettings.exe";//更新地址

            ///字符串处理------------------------------------------------------------------
            /// <summary>
            /// 判断字符串是否为空或仅包含空白字符
            /// </summary>
            public static bool IsNullOrWhiteSpace(string str) {
                // IsNullOrEmpty runs first, so null never reaches All. For a non-empty string All
                // is true only if every char is whitespace: " \t" gives true and " a" gives false.
                return string.IsNullOrEmpty(str) || str.All(char.IsWhiteSpace);
            }

            /// <summary>
            /// This Class objects to convert the text file data to dataset.
            /// </summary>
            /// <param name="filepath">Filepath specifies in text file. example C:\\test.txt.</param>
            public static String[] ConvertTxtToDataSet(string filepath) {
                // Delegates with quiet set to false, so failures are reported in message boxes as
                // well as by the null result.
                return ConvertTxtToDataSet(filepath, false);
            }
            /// <summary>
            /// Reads a text list line by line from an http or https URL, or from a local file, and
            /// returns the kept lines. Null means an empty path, a missing file or any exception;
            /// an empty array means the source was read but had no data lines. With quiet set,
            /// failures produce only the null and no message box.
            /// </summary>
            public static String[] ConvertTxtToDataSet(string filepath, bool quiet) {
                List<string> servers = new List<string>();
                try {
                    // 判断路径是否为空或无效
                    if (string.IsNullOrEmpty(filepath)) {
                        if (!quiet) {
                            // Message and caption texts pass through the launcher's translation
                            // helper before display.
                            MessageBox.Show(PSOBBLauncher.I18N.T("文件路径为空或无效！"), PSOBBLauncher.I18N.T("错误"));
                        }
                        return null;
                    }

                    // 检查路径类型：网络路径或本地路径
                    if (filepath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                        filepath.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
                        // 处理网络路径
                        using (WebClient client = new WebClient())
                        using (Stream stream = client.OpenRead(filepath))
                        using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("GB18030"), true)) {
                            // The reader decodes as GB18030 unless a byte order mark is found,
                            // because the third argument turns BOM detection on; a file with a BOM
                            // is decoded by that BOM instead.
                            string strvalue;
                            while ((strvalue = reader.ReadLine()) != null) {
                                // Skips blank lines and lines whose first non-blank character is
                                // #. Leading whitespace is ignored only for this test and is not
                                // trimmed from the kept text.
                                if (!string.IsNullOrWhiteSpace(strvalue) && !strvalue.TrimStart().StartsWith("#")) {
                                    // Removes every double quote anywhere in the line but keeps
                                    // surrounding whitespace, so a line of two spaces, "abc" and a
                                    // space becomes two spaces, abc and a space.
                                    string setdata = strvalue.Replace("\"", "");
                                    servers.Add(setdata); // 返回值是子级文件列表
                                }
                            }
                        }
                    }
                    else if (File.Exists(filepath)) {
                        // 处理本地路径
                        using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                        using (StreamReader reader = new StreamReader(fs, Encoding.GetEncoding("GB18030"), true)) {
                            string strvalue;
                            while ((strvalue = reader.ReadLine()) != null) {
                                // Same filter and quote stripping as the network branch; the two
                                // loops need to be changed together if the line rules change.
                                if (!string.IsNullOrWhiteSpace(strvalue) && !strvalue.TrimStart().StartsWith("#")) {
                                    string setdata = strvalue.Replace("\"", "");
                                    servers.Add(setdata); // 返回值是子级文件列表
                                }
                            }
                        }
                    }
                    else {
                        // 路径无效或文件不存在
                        if (!quiet) {
                            MessageBox.Show(PSOBBLauncher.I18N.T("文件路径无效或文件不存在！"), PSOBBLauncher.I18N.T("错误"));
                        }
                        return null;
                    }

                    // The lines come back in source order, and duplicates are kept.
                    return servers.ToArray(); // 返回值是子级文件列表
                }
                catch (Exception ex) {
                    // One handler covers network, decoding and file errors alike; unless quiet is
                    // set the exception message is shown, and null is returned in every case.
                    if (!quiet) {
                        MessageBox.Show(PSOBBLauncher.I18N.T("发生错误: ") + ex.Message, PSOBBLauncher.I18N.T("错误"));
                    }
                    return null;
                }
            }

            /// <summary>
            /// Converts an image into a GraphicsPath.
            /// </summary>
            /// <param name="img">The image to convert.</param>
            /// <returns>A GraphicsPath representing the image's non-transparent areas.</returns>
            public static GraphicsPath subGraphicsPath(System.Drawing.Image img) {
                // A null image gives null, which ControlTrans treats as "leave the region
                // unchanged".
                if (img == null) {
                    return null; // 返回 null，由调用方处理
                }

                GraphicsPath gp = new GraphicsPath(FillMode.Alternate);
                // Works on a copy so the caller's image is never locked or changed; the copy is
                // disposed before returning.
                Bitmap bmp = new Bitmap(img);
                int Width = bmp.Width;
                int Height = bmp.Height;

                // Locking as Format24bppRgb gives every pixel exactly 3 bytes whatever the source
                // format, so any alpha channel is dropped and the shape is found only by comparing
                // colours with the first pixel.
                BitmapData bmData = bmp.LockBits(
                    new Rectangle(0, 0, Width, Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                // Needs the project to allow unsafe code; scan0 walks the locked buffer directly
                // and is advanced pixel by pixel.
                unsafe {
                    byte* scan0 = (byte*)bmData.Scan0;
                    // Stride is the padded byte length of one row, and subtracting Width * 3
                    // leaves only the padding to skip after each row. For example, width 5 gives
                    // 15 data bytes in a stride of 16, so 1 byte is skipped.
                    int stride = bmData.Stride - Width * 3;
                    // The first pixel's three bytes are taken as the background colour. Any pixel
                    // differing in any byte counts as part of the shape, so the top-left pixel
                    // must be background for the result to make sense.
                    int R = scan0[0];
                    int G = scan0[1];
                    int B = scan0[2];

                    // nX is the start column of the open run of non-background pixels on the
                    // current row, or -1 when no run is open.
                    int nX = -1;
                    for (int y = 0; y < Height; y++) {
                        for (int x = 0; x < Width; x++) {
                            // Opens a run at the first pixel that differs from the background.
                            if (nX == -1 && (scan0[0] != R || scan0[1] != G || scan0[2] != B)) {
                                nX = x;
                            }

                            // Closes the run at the first background pixel after it and adds a
                            // one-pixel-high rectangle that excludes that pixel. For example, row
                            // bg,bg,fg,fg,bg opens at x=2 and closes at x=4 with Rectangle(2, y,
                            // 2, 1).
                            if (nX > -1 && scan0[0] == R && scan0[1] == G && scan0[2] == B) {
                                gp.AddRectangle(new Rectangle(nX, y, x - nX, 1));
                                nX = -1;
                            }

                            // A run still open at the last column is closed including that column:
                            // row bg,fg,fg,fg of width 4 yields Rectangle(1, y, 3, 1). A run
                            // opened on the last pixel itself gets width 1. Resetting nX here
                            // keeps runs from spanning two rows.
                            if (x == Width - 1 && nX > -1) {
                                gp.AddRectangle(new Rectangle(nX, y, x - nX + 1, 1));
                                nX = -1;
                            }

                            // Steps over one 3-byte pixel; the row padding is skipped separately
                            // after the inner loop.
                            scan0 += 3;
                        }
                        scan0 += stride;
                    }
                }

                // UnlockBits has to come before disposing the bitmap; the returned path belongs to
                // the caller.
                bmp.UnlockBits(bmData);
                bmp.Dispose();
                return gp;
            }


            //设置的窗口为
            public static void ControlTrans(Control control, System.Drawing.Image img) {
                // Clips the control to the non-background runs of the image, so only those pixels
                // of the control stay visible and clickable; with a null image the existing Region
                // is kept.
                GraphicsPath gp = subGraphicsPath(img);
                if (gp == null) {
                    return;
                }
                control.Region = new Region(gp);
            }

            /// <summary>
            /// This Class check the registry.
            /// </summary>
            public static void Check_Reg()
            {
                //创建注册表
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ToolUtil.PSOBBRegpath, true);
                // Opens the settings key writable and creates it if it is missing, so the reads
                // below find a key. It is closed again at once; each later write reopens the key
                // through Registry.SetValue.
                if (regKey == null){
                    regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ToolUtil.PSOBBRegpath);
                }
                // regKey is non-null here because CreateSubKey opens or creates the key; a
                // permission failure in either call throws out of Check_Reg.
                regKey.Close();
                //不存在：账户-自动登录
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_Regkey) == null)
                {
                    // Every block follows one pattern: a null read means the value is absent or
                    // unreadable, and a default is written with an explicit kind. There is no try
                    // block, so a failing SetValue stops all the defaults after it from being
                    // written.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_Regkey, "", Microsoft.Win32.RegistryValueKind.String);
                }
                //不存在：账户-自动登录开关
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_CHECK_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_CHECK_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，账户-自动登录5个账户，弃用
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_CTRL_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_CTRL_Regkey, new byte[] { 0x3D, 0xAA, 0xD0, 0x6E, 0xAE, 0x64, 0xCD, 0x48 }, Microsoft.Win32.RegistryValueKind.Binary);
                }
                // 不存在，账户-自动登录被选中的账户
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_SEL_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNT_SEL_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，账户-自动登录保存的账户
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNTS_Regkey) == null)
                {
                    // Ten placeholder entries are written as a MultiString. Later reads return the
                    // array's type name, which is non-null, so this default is not written again.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.ACCOUNTS_Regkey, new string[] { "空", "空", "空", "空", "空", "空", "空", "空", "空", "空" }, Microsoft.Win32.RegistryValueKind.MultiString);
                }
                // 不存在，设定-官网链接
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.BILLING_SITE_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.BILLING_SITE_Regkey, ToolUtil.Website, Microsoft.Win32.RegistryValueKind.String);
                }
                // 设定-官网链接
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.BILLING_SITE_Regkey) != ToolUtil.Website)
                {
                    // Runs even when the check above has just written the value; then the read
                    // matches and nothing is written. An existing different value is overwritten
                    // on every call, so after a successful run BILLING_SITE always equals Website.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.BILLING_SITE_Regkey, ToolUtil.Website, Microsoft.Win32.RegistryValueKind.String);
                }
                // 不存在，游戏-国家代码
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.CLIENT_CODE_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.CLIENT_CODE_Regkey, 14, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，过去遗留的控制缓存，弃用
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.CTRLBUF_Regkey) == null)
                {
                    // new byte[12] is twelve zero bytes, stored as a Binary value.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.CTRLBUF_Regkey, new byte[12], Microsoft.Win32.RegistryValueKind.Binary);
                }
                // 不存在，过去遗留的扩展0，弃用
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.EXT0_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.EXT0_Regkey, 0x02, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，读取-后台声音
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.FOCUS_SOUND_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.FOCUS_SOUND_Regkey, 0x00, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，读取游戏-字体
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.FONT_JPN_Regkey) == null)
                {
                    // The only String-kind default that is neither empty nor a web address.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.FONT_JPN_Regkey, "System", Microsoft.Win32.RegistryValueKind.String);
                }
                // 不存在，游戏-字体
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.FONT_SEL_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.FONT_SEL_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-特殊效果
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GRAPHICCTRL_Regkey) == null)
                {
                    // Thirty-six zero bytes, stored as a Binary value.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GRAPHICCTRL_Regkey, new byte[36], Microsoft.Win32.RegistryValueKind.Binary);
                }
                // 不存在，游戏-HUD
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.HighResHUD_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.HighResHUD_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-HUD
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.HUDScale_Regkey) == null)
                {
                    // 0x000003E8 is 1000 in decimal.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.HUDScale_Regkey, 0x000003E8, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，过去遗留的界面位置
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.INSTALL_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.INSTALL_Regkey, 0x01, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-非VIP
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.OldCheck_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.OldCheck_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，账户密码，加密
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.Password_Regkey) == null)
                {
                    // An empty binary value still reads back as non-null, so from then on it
                    // counts as present.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.Password_Regkey, new byte[0], Microsoft.Win32.RegistryValueKind.Binary);
                }
                //密码存储
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.PASSWORD_CHECK_Regkey) == null)
                {
                    // The string "0" is stored with DWord kind; Registry.SetValue converts it to
                    // the integer 0 for that kind.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.PASSWORD_CHECK_Regkey, "0", Microsoft.Win32.RegistryValueKind.DWord);
                }
                //不存在，账户密码
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.PASSWORDS_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.PASSWORDS_Regkey, new string[] { "空", "空", "空", "空", "空", "空", "空", "空", "空", "空" }, Microsoft.Win32.RegistryValueKind.MultiString);
                }
                // 不存在，游戏-特殊效果-卡通问题
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_CELSHADER_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_CELSHADER_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-特殊效果-景深
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_DOF_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_DOF_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-特殊效果-亮光
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_HDR_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_HDR_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-特殊效果-多重采样抗锯齿
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_MSAA_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_MSAA_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-特殊效果-增强抗锯齿
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_SMAA_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_SMAA_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，游戏-特殊效果-环境光遮蔽
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_SSAO_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.D3D_SET_SSAO_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }

                // 不存在，游戏-分辨率
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.Resolution_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.Resolution_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，设定-服务器选择
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.SERVERCHOICE_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.SERVERCHOICE_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，设定-服务器选择
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.SERVERSELECT_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.SERVERSELECT_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，设定-音控
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.SOUNDCTRL_Regkey) == null)
                {
                    // Twelve zero bytes, the same shape as the CTRLBUF default.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.SOUNDCTRL_Regkey, new byte[12], Microsoft.Win32.RegistryValueKind.Binary);
                }
                //存储更细地址
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.UpdateADDRESS_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.UpdateADDRESS_Regkey, ToolUtil.Website_update, Microsoft.Win32.RegistryValueKind.String);
                }
                //存储更细地址
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.UpdateADDRESS_Regkey) != ToolUtil.Website_update)
                {
                    // Same forced overwrite as BILLING_SITE: after a successful run UpdateADDRESS
                    // always equals Website_update.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.UpdateADDRESS_Regkey, ToolUtil.Website_update, Microsoft.Win32.RegistryValueKind.String);
                }
                // 不存在，设定-背景音乐音量
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.Volume_BGM_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.Volume_BGM_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，设定-音效音量
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.Volume_SFX_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.Volume_SFX_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //官网连接
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_OFFICIAL_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_OFFICIAL_Regkey, ToolUtil.Website, Microsoft.Win32.RegistryValueKind.String);
                }
                //官网连接
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_OFFICIAL_Regkey) != ToolUtil.Website)
                {
                    // Forced overwrite: WEBSITE_OFFICIAL is reset to Website on every call.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_OFFICIAL_Regkey, ToolUtil.Website, Microsoft.Win32.RegistryValueKind.String);
                }
                //账户链接
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_REG_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_REG_Regkey, ToolUtil.Website_reg, Microsoft.Win32.RegistryValueKind.String);
                }
                //账户链接
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_REG_Regkey) != ToolUtil.Website_reg)
                {
                    // Forced overwrite: WEBSITE_REG is reset to Website_reg on every call.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.WEBSITE_REG_Regkey, ToolUtil.Website_reg, Microsoft.Win32.RegistryValueKind.String);
                }
                // 不存在，设定-窗口模式
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.WINDOW_MODE_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.WINDOW_MODE_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                // 不存在，设定-自动换行
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.WORD_WRAP_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.WORD_WRAP_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //快速跳转地图
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_FAST_WARP_Regkey) == null)
                {
                    // This and most of the GAMESET defaults below start at 1; only GAMESET_IME
                    // starts at 0.
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_FAST_WARP_Regkey, 0x00000001, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //√单人UI
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_IME_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_IME_Regkey, 0x00000000, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //迷子在步行区出现
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_MAG_VISIBLE_IN_PIONEER2_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_MAG_VISIBLE_IN_PIONEER2_Regkey, 0x00000001, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //显示怪物HP条
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_MONSTER_HP_BAR_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_MONSTER_HP_BAR_Regkey, 0x00000001, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //对攻击比较低的职业-购入与商店
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_SHOP_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_SHOP_Regkey, 0x00000001, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //跳过游戏开始演出
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_SKIP_INTRO_CREDITS_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_SKIP_INTRO_CREDITS_Regkey, 0x00000001, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //大厅列表高度
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_LIST_WINDOW_HEIGHT_Regkey) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_LIST_WINDOW_HEIGHT_Regkey, 0x00000001, Microsoft.Win32.RegistryValueKind.DWord);
                }
                //HUD掉落物名称显示
                if (ToolUtil.GetRegistryValue(ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_DROP_ITEM_LABEL_KEY) == null)
                {
                    Microsoft.Win32.Registry.SetValue(ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath, ToolUtil.GAMESET_DROP_ITEM_LABEL_KEY, 0x00000001, Microsoft.Win32.RegistryValueKind.DWord);
                }
            }
            
            /// <summary>
            /// 从完整 URL 中提取主机名或域名
            /// </summary>
            /// <param name="url">要解析的 URL</param>
            /// <returns>主机名或域名，格式错误时返回 null</returns>
            public static string ExtractDomain(string url)
            {
                try
                {
                    // Uri.Host drops the scheme, port, path and query, and is lower-cased for
                    // http-style schemes.
                    Uri uri = new Uri(url);
                    return uri.Host; // Host 属性会自动屏蔽端口号和路径信息
                }
                catch (UriFormatException)
                {
                    // A malformed or relative string lands here and yields null, with a console
                    // message only. A null url raises ArgumentNullException, which this handler
                    // does not catch.
                    Console.WriteLine("无效的 URL 格式");
                    return null;
                }
            }

            /// <summary>
            /// 将域名解析为 IP 地址
            /// </summary>
            /// <param name="domain">要解析的域名</param>
            /// <returns>解析得到的 IP 地址（字符串形式），如果解析失败返回 null</returns>
            public static string ResolveDomainToIP(string domain) {
                // Blank input is logged and rejected before any DNS query.
                if (string.IsNullOrWhiteSpace(domain)) {
                    PSOBBLauncher.WriteLog.Log("更新错误","域名不能为空或空白");
                    return null;
                }

                // Each step is logged, so a successful call writes three log lines: the start, the
                // full address list and the chosen address.
                try {
                    // 记录解析操作
                    PSOBBLauncher.WriteLog.Log("域名解析", "开始解析域名: " + domain);

                    // 获取域名解析后的 IP 地址列表
                    IPAddress[] addresses = Dns.GetHostAddresses(domain);

                    // 记录解析出的 IP
                    PSOBBLauncher.WriteLog.Log("域名解析", "解析到的 IP 地址: " + string.Join(", ", addresses.Select(ip => ip.ToString()).ToArray()));

                    // 优先返回 IPv4 地址
                    foreach (IPAddress ip in addresses) {
                        // The first IPv4 address in resolver order wins, even if IPv6 addresses
                        // come before it in the list.
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
                            PSOBBLauncher.WriteLog.Log("域名解析", "返回 IPv4 地址: " + ip.ToString());
                            return ip.ToString();
                        }
                    }

                    // 如果没有 IPv4，则返回第一个 IP 地址
                    if (addresses.Length > 0) {
                        // Reached only when no IPv4 address was found, so the result is then the
                        // first address of another family, typically IPv6.
                        PSOBBLauncher.WriteLog.Log("域名解析", "返回第一个 IP 地址: " + addresses[0].ToString());
                        return addresses[0].ToString();
                    }
                }
                catch (System.Net.Sockets.SocketException socketEx) {
                    // SocketException is caught first as the usual DNS failure; any other error
                    // falls to the general handler. Both paths end in the null below.
                    PSOBBLauncher.WriteLog.Log("更新错误","DNS 解析失败：" + socketEx.Message);
                }
                catch (Exception ex) {
                    PSOBBLauncher.WriteLog.Log("更新错误", "解析域名失败: " + ex.Message);
                }

                // Null covers blank input, both failure kinds and an empty address list.
                return null;
            }

            /// <summary>
            /// 替换 URL 中的域名部分为 IP 地址
            /// </summary>
            /// <param name="url">原始 URL</param>
            /// <param name="ip">解析得到的 IP</param>
            /// <returns>替换后的 URL</returns>
            public static string ReplaceDomainWithIP(string url, string ip) {
                // new Uri throws on a malformed url, and nothing here catches it.
                Uri uri = new Uri(url);
                // Uri.Host comes back normalised, for example lower-cased, so it may not match the
                // original text byte for byte; the search below is case-insensitive for that
                // reason.
                string host = uri.Host;
                // 只替换 "://" 之后的主机部分（不区分大小写），路径中的同名文字不变
                int index = url.IndexOf(host, url.IndexOf("://") + 3, StringComparison.OrdinalIgnoreCase);
                // Replaces host.Length characters at the first match, so the scheme, port, path
                // and query around the host are kept exactly as written.
                return url.Remove(index, host.Length).Insert(index, ip);
            }

            /// <summary>
            /// 安全拼接路径，避免在相对路径之间插入多余的反斜杠
            /// </summary>
            /// <param name="str1">基础路径</param>
            /// <param name="filelist">文件列表，其中下标 0 存放最新版本文件名，下标 1 存放最近一次更新日志文件名</param>
            /// <param name="index">指定要使用的文件名下标</param>
            /// <returns>拼接后的完整路径</returns>
            public static string SafeCombine(string str1, IList<string> filelist, int index) {
                // Any bad argument gives an empty string rather than an exception, so callers must
                // test for it. For example, index 2 on a two-item list returns "".
                if (string.IsNullOrWhiteSpace(str1) || filelist == null || filelist.Count == 0 || index < 0 || index >= filelist.Count) {
                    return string.Empty;
                }

                // Only the base path is trimmed; the list entry is used exactly as stored.
                string basePath = str1.Trim();
                string filePath = filelist[index];

                // 检查空字符串或空白字符串
                if (string.IsNullOrWhiteSpace(filePath)) {
                    return string.Empty;
                }

                // 如果是绝对路径，直接返回不需要拼接的文件路径
                if (Path.IsPathRooted(filePath)) {
                    // A rooted entry such as C:\x.txt or \x.txt is returned as it is, ignoring the
                    // base.
                    return filePath;
                }

                // 使用 Path.Combine 进行安全拼接
                return Path.Combine(basePath, filePath);
            }

            /// <summary>
            /// 安全拼接 str1 和 str2 避免在相对路径之间插入多余的反斜杠
            /// </summary>
            /// <param name="str1">基础路径</param>
            /// <param name="str2">文件路径</param>
            /// <returns>拼接后的完整路径</returns>
            public static string SafeCombine(string str1, string str2) {
                // 检查空字符串或空白字符串
                if (IsNullOrWhiteSpace(str2)) {
                    // A blank str2 gives an empty string before str1 is looked at; otherwise str1
                    // must not be null, since StartsWith is called on it.
                    return string.Empty;
                }

                // 如果 str1 是 URL，直接拼接，避免使用Path.Combine破坏协议前缀
                if (str1.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                    str1.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
                    // 支持 str1 是以 / 结尾，以及不以 / 结尾
                    return str1.EndsWith("/") ? str1 + str2 : str1 + "/" + str2;
                }

                // 如果是绝对路径，直接返回不需要拼接的文件路径
                if (Path.IsPathRooted(str2)) {
                    // Reached only for non-URL bases. In the URL branch above, a single '/' is
                    // added only if str1 lacks a trailing one, so a base ending in '/' and the
                    // same base without it join to the same text. A leading '/' on str2 is not
                    // removed there.
                    return str2;
                }

                // 使用 Path.Combine 进行安全拼接
                return Path.Combine(str1, str2);
            }

            public static string GetLastFolder(string path)
            {
                // Returns the name of the directory that holds path, not of path itself:
                // C:\a\b\file.txt and C:\a\b\ both give "b", because GetDirectoryName drops the
                // last segment. For a root such as C:\ GetDirectoryName returns null and the
                // DirectoryInfo constructor throws.
                DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(path));
                return info.Name;
            }
            /// <summary>
            /// 获取文件大小
            /// </summary>
            /// <param name="URL">文件的URL</param>
            /// <returns>文件大小(字节为单位)</returns>
            public static string GetInfo(string URL)
            {
                string getsize;
                long size = 0;
                // The scheme test ignores case through ToLower; any scheme other than http, https
                // and ftp yields the fixed failure text instead of an exception.
                if (URL.ToLower().StartsWith("http://") || URL.ToLower().StartsWith("https://"))
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
                    // HEAD asks only for headers, so ContentLength is the server-reported length
                    // without a download. It is -1 when the server sends none, which GetFileSize
                    // turns into "0".
                    request.Method = "HEAD";
                    request.Timeout = 10000;
                    request.MaximumAutomaticRedirections = 4;
                    // Sends the current user's default credentials if the server asks for
                    // authentication.
                    request.Credentials = CredentialCache.DefaultCredentials;
                    // Timeouts, DNS failures and error status codes throw WebException from
                    // GetResponse, and this method does not catch them.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        size = response.ContentLength;
                    }
                    getsize = GetFileSize(size);
                }
                else if (URL.ToLower().StartsWith("ftp://"))
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(URL);
                    // SIZE is the FTP size command; the reported size also arrives in
                    // ContentLength.
                    request.Method = "SIZE";
                    request.UseBinary = true;
                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {
                        size = response.ContentLength;
                    }
                    getsize = GetFileSize(size);
                }
                else
                {
                    getsize = "获取文件大小失败";
                }

                return getsize;
            }
            /// <summary>
            /// 返回字节大小
            /// </summary>
            /// <param name="filesize"></param>
            /// <returns></returns>
            public static string GetFileSize(long filesize)
            {
                // Thresholds are checked from the largest down, so each value takes the largest
                // unit it reaches: 1536 gives "1.50 KB", 1048576 gives "1.00 MB" and 5 gives "5.00
                // bytes". The decimal separator follows the current culture.
                try
                {
                    // 小于0的情况，直接返回字符串“0”
                    if (filesize < 0L) { return "0"; }

                    // 取值范围为大于等于1073741824(1GB多一些)的情况，以“GB”表示
                    else if (filesize >= 1073741824L)
                    {
                        // Dividing by 1024.0 first makes the whole chain floating point, so the
                        // fraction is kept rather than truncated.
                        return string.Format("{0:0.00} GB", filesize / 1024.0 / 1024 / 1024);
                    }

                    // 取值范围为大于等于1048576(1MB多一些)或小于1073741824(1GB多一些)的情况，以“MB”表示
                    else if (filesize >= 1048576L)
                    {
                        return string.Format("{0:0.00} MB", filesize / 1024.0 / 1024);
                    }

                    // 取值范围为大于等于1024(1K多一些)或小于1048576(1MB多一些)的情况，以“KB”表示
                    else if (filesize >= 1024L)
                    {
                        return string.Format("{0:0.00} KB", filesize / 1024.0);
                    }

                    // 取值范围为大于0或小于1024(1K多一些)的情况，以“bytes”表示
                    else
                    {
                        return string.Format("{0:0.00} bytes", filesize);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // 获取远程文件的大小（兼容 HTTP/HTTPS）
            // 出错返回“未知”
            //newfile_info:远程文件
            public static string GetFileSizeFromWeb(string newfile_info)
            {
                try
                {
                    // new Uri throws UriFormatException for a malformed address. That is not a
                    // WebException, so it leaves this method instead of becoming the fixed text.
                    HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(newfile_info));
                    httpWebRequest.Method = "HEAD";
                    httpWebRequest.Timeout = 10000;

                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        // A missing Content-Length gives -1, which GetFileSize turns into "0"
                        // rather than the unknown text.
                        return GetFileSize(httpWebResponse.ContentLength);
                    }
                }
                catch (System.Net.WebException)
                {
                    // Covers timeouts, DNS failures and error status codes raised by GetResponse.
                    return "未知";
                }
            }

            //获取远程文件的修改时间并比较大小，如果大小不相等，返回false
            public static bool CompareFileSizeAndTime(string oldfile_info, string newfile_info, out DateTime newTime)
            {
                // Assigned first because an out parameter must be set before the method returns;
                // it stays DateTime.MinValue only if the method throws.
                newTime = DateTime.MinValue;
                FileInfo fileInfo = new FileInfo(oldfile_info);
                // FileInfo.Length throws if the local file is missing, before any request is made.
                long oldFileSize = fileInfo.Length;

                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(newfile_info));
                webRequest.Method = "HEAD";
                webRequest.Timeout = 10000;

                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    // LastModified is read from the response headers and handed back to the
                    // caller; only the sizes decide the return value.
                    newTime = webResponse.LastModified;
                    // A server that sends no length reports -1, which never equals a real file
                    // length, so the result is then false.
                    long newFileSize = webResponse.ContentLength;

                       return oldFileSize == newFileSize;
                }
            }

            /// <summary>
            /// 比较本地文件的 SHA-256 与远程文件的 SHA-256
            /// </summary>
            /// <param name="localFilePath">本地文件的完整路径</param>
            /// <param name="remoteFileUrl">远程文件的 URL</param>
            /// <returns>返回 true 表示文件一致，false 表示不同或者无法获取远程哈希</returns>
            public static bool CompareFilesBySha256(string localFilePath, string remoteFileUrl)
            {
                // One SHA256 instance hashes both sources in turn; ComputeHash starts over on each
                // call, so the remote hash does not include the local data. The local hash comes
                // first and its IO errors are not caught, so a missing local file throws instead
                // of returning false.
                using (var sha256 = System.Security.Cryptography.SHA256.Create())
                {
                    // 计算本地文件哈希
                    string localHash = CalculateFileHash(sha256, localFilePath);

                    // 尝试获取远程文件哈希
                    string remoteHash = CalculateRemoteFileHash(sha256, remoteFileUrl);

                    // 如果无法获取远程哈希，则按需更新
                    if (string.IsNullOrEmpty(remoteHash))
                    {
                        // An unavailable remote hash counts as a mismatch, so the caller treats
                        // the file as changed.
                        PSOBBLauncher.WriteLog.Log("SHA256校验", "无法获取远程哈希，按需更新: " + remoteFileUrl);
                        return false;
                    }

                    // 比较哈希值
                    return string.Equals(localHash, remoteHash, StringComparison.OrdinalIgnoreCase);
                }
            }

            /// <summary>
            /// 计算本地文件的 SHA-256 哈希值
            /// </summary>
            public static string CalculateFileHash(System.Security.Cryptography.SHA256 sha256, string filePath)
            {
                // Streams the file, so large files are hashed without loading them into memory
                // whole.
                using (var fileStream = System.IO.File.OpenRead(filePath))
                {
                    var hashBytes = sha256.ComputeHash(fileStream);
                    // BitConverter gives dashed upper-case hex: bytes AB 01 become "AB-01", which
                    // turns into "ab01". A SHA-256 result is always 64 characters.
                    return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
                }
            }

            /// <summary>
            /// 计算远程文件的 SHA-256 哈希值
            /// </summary>
            public static string CalculateRemoteFileHash(System.Security.Cryptography.SHA256 sha256, string url)
            {
                try
                {
                    // A plain GET downloads the whole remote body just to hash it. The timeout is
                    // 30000 ms, longer than the 10000 ms used for the HEAD requests.
                    var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                    webRequest.Timeout = 30000;

                    using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                    using (var responseStream = webResponse.GetResponseStream())
                    {
                        // The response stream is hashed as it arrives, without buffering the body
                        // first.
                        var hashBytes = sha256.ComputeHash(responseStream);
                        return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
                    }
                }
                catch (Exception rEx)
                {
                    // Any failure, including a non-success status from GetResponse, is logged and
                    // mapped to null, which CompareFilesBySha256 reads as a mismatch.
                    PSOBBLauncher.WriteLog.Log("SHA256远程哈希", rEx.Message);
                    return null;
                }
            }

        }
}
