/*
 * Entry point of the launcher. It makes sure the game's registry values exist, reads the saved
 * account and password slots, and lets the user tick accounts in a picker dialog. It then starts
 * one game instance per ticked account from the launcher's own folder, and nothing is launched
 * until the dialog has closed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using ToolUtils;

namespace PSOBBLauncher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This runs first so that the key and its ten-slot defaults exist before they are
            // read.
            ToolUtil.Check_Reg();

            // 保存的账户与密码各十格，"空" 为空格位
            string key = ToolUtil.MAINRegpath + ToolUtil.PSOBBRegpath;
            // If the key is missing, GetValue gives null, which falls back to an empty array.
            string[] names = Registry.GetValue(key, ToolUtil.ACCOUNTS_Regkey, null) as string[] ?? new string[0];
            string[] passwords = Registry.GetValue(key, ToolUtil.PASSWORDS_Regkey, null) as string[] ?? new string[0];
            object sel = Registry.GetValue(key, ToolUtil.ACCOUNT_SEL_Regkey, 0);
            var accounts = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < names.Length; ++i)
            {
                if (names[i] == "空") continue;
                // Passwords are matched by slot index. For example, names {alice, 空, bob} with
                // passwords {pw1, 空, 空} give alice/pw1 and bob with "". Slots past the end of a
                // shorter password array also get "".
                string password = i < passwords.Length && passwords[i] != "空" ? passwords[i] : "";
                accounts.Add(new KeyValuePair<string, string>(names[i], password));
            }

            // A selection value that is absent, or stored as anything other than an int, falls
            // back to 0.
            using (var picker = new AccountPickerForm(accounts, sel is int ? (int)sel : 0))
            {
                DpiScale.FitFormToScreen(picker);
                // ShowDialog blocks until the window closes, and Selected is read only afterwards.
                picker.ShowDialog();
                // 启动器与 psobb.exe 同在游戏目录
                foreach (var account in picker.Selected)
                    MultiOpen.LaunchWithAccount(AppDomain.CurrentDomain.BaseDirectory, account.Key, account.Value);
            }
        }
    }
}
