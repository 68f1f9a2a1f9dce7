/*
 * Drives the launcher both end to end and piece by piece. Account slots are written to the
 * registry, the picker dialog is operated through Shared's idle hook, and launches are checked
 * through the psobb-*.log files the game executable leaves in its folder. Other tests cover the
 * switch file line, the password blob tied to the account name, DPI font and size scaling, the
 * daily log and culture-driven translation. Several tests share the registry key and the program
 * folder's Log file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PSOBBLauncher.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Ten "空" markers, which is the empty-slot form the launcher reads. Slots pads the given
        /// entries with them and cuts the result to ten, so Slots("a", "b") gives a, b and eight
        /// "空".
        /// </summary>
        static readonly string[] Empty10 = Enumerable.Repeat("空", 10).ToArray();

        static string[] Slots(params string[] first)
        {
            return first.Concat(Empty10).Take(10).ToArray();
        }

        [Fact]
        public void Start_LaunchesOneInstancePerChosenAccount()
        {
            // Clearing the key first means Check_Reg recreates the defaults and no value from an
            // earlier test survives.
            Shared.ClearKey();
            // Slot 1 is empty and gets skipped. bob has "空" as his password, so he loads with ""
            // and the picker leaves him unchecked.
            Registry.SetValue(Shared.Key, "ACCOUNTS", Slots("alice", "空", "bob", "carol"), RegistryValueKind.MultiString);
            Registry.SetValue(Shared.Key, "PASSWORDS", Slots("pw1", "空", "空", "pw3"), RegistryValueKind.MultiString);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Old logs in the program folder would otherwise satisfy the wait before the new
            // instances have written anything.
            Shared.ClearGameLogs(dir);
            // The hook is set before Main runs, because ShowDialog blocks until the handler
            // presses Launch.
            Shared.WhenShown(f => Shared.Press(f, "启动"));

            // Runs the launcher's real Main, including Check_Reg, the registry read and the
            // launches from the program folder.
            typeof(AccountPickerForm).Assembly.EntryPoint.Invoke(null, null);

            string log = Shared.WaitForGame(dir, "account=alice password=pw1", "account=carol password=pw3");
            Assert.Contains("account=alice password=pw1", log);
            Assert.Contains("account=carol password=pw3", log);
            Assert.DoesNotContain("bob", log);
            // Check_Reg has rewritten the billing address to ToolUtil.Website.
            Assert.Equal(ToolUtils.ToolUtil.Website, Registry.GetValue(Shared.Key, "BILLING_SITE", null));
        }

        /// <summary>
        /// Pairs up a flat list of name, password, name, password.
        /// </summary>
        static List<KeyValuePair<string, string>> Accounts(params string[] pairs)
        {
            var list = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < pairs.Length; i += 2) list.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
            return list;
        }

        /// <summary>
        /// Runs act once the picker is visible, then returns Selected after the dialog has closed
        /// and before the form is disposed.
        /// </summary>
        static List<KeyValuePair<string, string>> Pick(List<KeyValuePair<string, string>> accounts, Action<Form> act)
        {
            using (var form = new AccountPickerForm(accounts, 0))
            {
                Shared.WhenShown(act);
                form.ShowDialog();
                return form.Selected;
            }
        }

        /// <summary>
        /// Single throws unless the form directly holds exactly one CheckedListBox.
        /// </summary>
        static CheckedListBox List(Form f) { return f.Controls.OfType<CheckedListBox>().Single(); }

        [Fact]
        public void Picker_ChecksSavedPasswords_AndGivesTheCheckedOnes()
        {
            // b has no saved password, so it should appear unchecked, with the translated marker
            // after two spaces.
            var accounts = Accounts("a", "p", "b", "", "c", "q");
            bool[] shown = null;
            string second = null;
            var selected = Pick(accounts, f =>
            {
                var list = List(f);
                // Captures the initial check state before anything is changed.
                shown = Enumerable.Range(0, 3).Select(list.GetItemChecked).ToArray();
                second = (string)list.Items[1];
                // With c unchecked, only a is left, so Selected must be exactly a's pair, password
                // included.
                list.SetItemChecked(2, false);
                Shared.Press(f, "启动");
            });
            Assert.Equal(new[] { true, false, true }, shown);
            Assert.Equal("b  " + I18N.T("(未存密码)"), second);
            Assert.Equal(new[] { accounts[0] }, selected);
        }

        [Fact]
        public void Picker_SelectAllAndNone_OnlyAccountChecked_CloseGivesEmpty()
        {
            // A lone account is checked even without a saved password, so pressing Launch returns
            // it.
            Assert.Equal(Accounts("solo", ""), Pick(Accounts("solo", ""), f => Shared.Press(f, "启动")));
            var accounts = Accounts("a", "", "b", "");
            // Select all also checks accounts that have no password, and the result keeps the
            // original order.
            Assert.Equal(accounts, Pick(accounts, f => { Shared.Press(f, "全选"); Shared.Press(f, "启动"); }));
            // Clearing every box and then pressing Launch gives an empty list, and so does closing
            // the window.
            Assert.Empty(Pick(Accounts("a", "p"), f => { Shared.Press(f, "全不选"); Shared.Press(f, "启动"); }));
            Assert.Empty(Pick(Accounts("a", "p"), f => f.Close()));
        }

        [Fact]
        public void Launch_StartsTheGameWithCredentials_OrRefuses()
        {
            // A fresh, empty folder with no psobb.exe in it.
            string dir = Shared.NewDir();
            // An empty-slot marker or an empty name is refused.
            Assert.False(MultiOpen.LaunchWithAccount(dir, "空", "p"));
            Assert.False(MultiOpen.LaunchWithAccount(dir, "", "p"));
            // With the executable missing, the launch is refused and the full expected path is
            // logged.
            Assert.False(MultiOpen.LaunchWithAccount(dir, "u1", "p1"));
            Assert.Contains("未找到包装器: " + Path.Combine(dir, "psobb.exe"), Shared.LogText());

            // After the built game executable is copied into the folder, both launches succeed.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "psobb.exe"), Path.Combine(dir, "psobb.exe"));
            Assert.True(MultiOpen.LaunchWithAccount(dir, "u1", "p1"));
            // A null password reaches the game as empty, which it reports as (none).
            Assert.True(MultiOpen.LaunchWithAccount(dir, "u2", null));
            string log = Shared.WaitForGame(dir, "account=u1 password=p1", "account=u2 password=(none)");
            Assert.Contains("account=u1 password=p1", log);
            Assert.Contains("account=u2 password=(none)", log);
        }

        [Fact]
        public void Switch_WritesTheSwitchLine()
        {
            string dir = Shared.NewDir(), file = Path.Combine(dir, MultiOpen.SwitchFile);
            Assert.True(MultiOpen.SwitchAccount(dir, "old", "new", "pw"));
            // The line holds old, new, password and a tick count, separated by tabs. The tick must
            // fall within the last 60 s of Environment.TickCount.
            string[] parts = File.ReadAllText(file).Split('\t');
            Assert.Equal(new[] { "old", "new", "pw" }, parts.Take(3));
            Assert.InRange(int.Parse(parts[3]), Environment.TickCount - 60000, Environment.TickCount);

            // A null old account is written as "*" and a null password as an empty field.
            Assert.True(MultiOpen.SwitchAccount(dir, null, "new", null));
            Assert.StartsWith("*\tnew\t\t", File.ReadAllText(file));
            // As with launching, an empty or "空" new account is refused.
            Assert.False(MultiOpen.SwitchAccount(dir, "old", "空", "pw"));
            Assert.False(MultiOpen.SwitchAccount(dir, "old", "", "pw"));
        }

        [Fact]
        public void Password_DecryptsOnlyForItsAccount()
        {
            byte[] blob = PSOBBPasswordCrypto.EncryptPassword("secret1", "my name");
            // The blob length equals BufferSize for this password.
            Assert.Equal(PSOBBPasswordCrypto.BufferSize, blob.Length);
            Assert.Equal("secret1", PSOBBPasswordCrypto.DecryptPassword(blob, "my name"));
            // Decrypting with the name minus its space gives the same password, while a different
            // name does not.
            Assert.Equal("secret1", PSOBBPasswordCrypto.DecryptPassword(blob, "myname"));
            Assert.NotEqual("secret1", PSOBBPasswordCrypto.DecryptPassword(blob, "other"));
            // A null or empty blob gives null.
            Assert.Null(PSOBBPasswordCrypto.DecryptPassword(null, "my name"));
            Assert.Null(PSOBBPasswordCrypto.DecryptPassword(new byte[0], "my name"));
        }

        [Fact]
        public void PasswordRegistry_HoldsTheEncryptedPassword()
        {
            // The encrypted blob lands in the Password value under the launcher key and decrypts
            // back with the same account name.
            PSOBBPasswordCrypto.FillPasswordRegistry("acc", "pw");
            Assert.Equal("pw", PSOBBPasswordCrypto.DecryptPassword((byte[])Registry.GetValue(Shared.Key, "Password", null), "acc"));
            PSOBBPasswordCrypto.FillPasswordRegistry("acc", "");
            // After an empty password the value is empty or absent, and absent is treated as empty
            // here.
            Assert.Empty((byte[])Registry.GetValue(Shared.Key, "Password", null) ?? new byte[0]);
        }

        [Fact]
        public void Dpi_FontsToPixels_AndForcedScaleShrinksTheWindow()
        {
            using (var form = new Form { ClientSize = new Size(280, 240) })
            {
                var button = new Button { Bounds = new Rectangle(10, 20, 70, 26), Font = new Font(FontFamily.GenericSansSerif, 9f) };
                form.Controls.Add(button);
                // 9 points become 12 pixels, which is 9 × 96 / 72, so this expectation matches a
                // 96-DPI screen.
                DpiScale.LockFontsToPixels(form);
                Assert.Equal(GraphicsUnit.Pixel, button.Font.Unit);
                Assert.Equal(12f, button.Font.Size);
                // Without an override the form fits the screen, the factor is 1 and the size stays
                // the same.
                Assert.Equal(1f, DpiScale.FitFormToScreen(form));
                Assert.Equal(new Size(280, 240), form.ClientSize);

                // PSOBB_TEST_SCALE forces the factor. It is cleared in finally so that later tests
                // get the normal scale.
                Environment.SetEnvironmentVariable("PSOBB_TEST_SCALE", "0.5");
                try { Assert.Equal(0.5f, DpiScale.FitFormToScreen(form)); }
                finally { Environment.SetEnvironmentVariable("PSOBB_TEST_SCALE", null); }
                // At 0.5, 280×240 becomes 140×120, the bounds (10, 20, 70, 26) become (5, 10, 35,
                // 13), and the 12-pixel font becomes 6.
                Assert.Equal(new Size(140, 120), form.ClientSize);
                Assert.Equal(new Rectangle(5, 10, 35, 13), button.Bounds);
                Assert.Equal(6f, button.Font.Size);
            }
        }

        [Fact]
        public void Log_AppendsCategoryAndMessage()
        {
            // A new GUID makes the message unique within the shared daily log, so earlier lines
            // cannot satisfy the check.
            string message = Guid.NewGuid().ToString();
            WriteLog.Log("测试", message);
            Assert.Contains("[测试] " + message, Shared.LogText());
        }

        [Fact]
        public void I18N_FollowsTheUICulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // I18N reads CurrentUICulture on every call, so switching the thread's culture
                // takes effect immediately.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                Assert.Equal("启动", I18N.T("启动"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("Launch", I18N.T("启动"));
                // Text that is not in the table comes back unchanged.
                Assert.Equal("未收录", I18N.T("未收录"));

                var form = new Form { Text = "错误" };
                var panel = new Panel();
                // The font is bold and in pixel units, so ApplyFont must keep size, unit and style
                // and change only the family.
                var button = new Button { Text = "全选", Font = new Font(FontFamily.GenericSansSerif, 13f, FontStyle.Bold, GraphicsUnit.Pixel) };
                panel.Controls.Add(button);
                form.Controls.Add(panel);
                // The button sits inside a panel, so this shows that Apply recurses below the
                // first level.
                I18N.Apply(form);
                I18N.ApplyFont(form);
                Assert.Equal("Error", form.Text);
                Assert.Equal("Select all", button.Text);
                Assert.Equal(13f, button.Font.Size);
                Assert.Equal(GraphicsUnit.Pixel, button.Font.Unit);
                Assert.Equal(FontStyle.Bold, button.Font.Style);
                form.Dispose();
            }
            finally { Thread.CurrentThread.CurrentUICulture = saved; }
        }
    }
}
