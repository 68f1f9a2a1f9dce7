/*
 * Translates interface text and chooses the interface font from the current UI culture, which is
 * read again on every call. When the two-letter language is zh, text comes back unchanged.
 * Otherwise T looks the text up in a fixed Chinese-to-English table, and unknown or null text
 * passes through as is. Apply and ApplyFont walk a control and all of its descendants, rewriting
 * each Text and each Font.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PSOBBLauncher
{
    // 界面语言：取当前 UI 区域性；中文原样显示，其他语言查英文对照表（表中没有的原样返回）
    public static class I18N
    {
        /// <summary>
        /// Keys must match the Chinese source strings exactly, trailing space included, as in
        /// "发生错误: ".
        /// </summary>
        static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "选择要启动的账号", "Choose the accounts to launch" },
            { "(未存密码)", "(no saved password)" },
            { "全选", "Select all" },
            { "全不选", "Clear" },
            { "启动", "Launch" },
            { "错误", "Error" },
            { "文件路径为空或无效！", "The file path is empty or invalid!" },
            { "文件路径无效或文件不存在！", "The file path is invalid or the file does not exist!" },
            { "发生错误: ", "An error occurred: " },
        };

        static bool IsChinese
        {
            // This is not cached, so changing the thread's UI culture takes effect at the next
            // call.
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh"; }
        }

        public static string T(string text)
        {
            string english;
            if (text == null || IsChinese || !English.TryGetValue(text, out english)) return text;
            return english;
        }

        // 把控件及其所有子控件的 Text 换成当前语言
        public static void Apply(Control root)
        {
            // The root's own Text is translated too, so a form's title changes along with its
            // controls.
            root.Text = T(root.Text);
            foreach (Control c in root.Controls) Apply(c);
        }

        // 控件树统一使用当前语言的界面字体，保留字号、单位与样式
        public static void ApplyFont(Control root)
        {
            Font f = root.Font;
            // A new Font is made per control that keeps the old size, style and unit. For example,
            // a 13-pixel bold font stays 13-pixel bold and only the family changes.
            root.Font = new Font(IsChinese ? "Microsoft YaHei UI" : "Segoe UI", f.Size, f.Style, f.Unit);
            foreach (Control c in root.Controls) ApplyFont(c);
        }
    }
}
