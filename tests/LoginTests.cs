/*
 * Runs the tool's Main with the Login form in a fresh folder. One test writes login_data.dat as
 * two lines, the ID and the password each encrypted with Key and IV, and expects them in the text
 * boxes. The other clicks login against a refusing or unreachable server and expects one message,
 * with nothing enabled or saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CyvoMex;
using MagicPlus_Lib;
using Xunit;

namespace Amastock.Tests
{
    public class LoginTests
    {
        static readonly Assembly Tool = typeof(Login).Assembly;
        /// <summary>
        /// Each is 32 ASCII characters, the 32 bytes Encrypt needs, and must match what Login
        /// decrypts with.
        /// </summary>
        const string Key = "ENCRYPTION_KEY_PLACEHOLDER_32CHR";
        const string IV = "ENCRYPTION_IV_PLACEHOLDER_32CHRS";

        [Fact]
        public void OpensWithTheRememberedLogin()
        {
            string folder = Windows.NewFolder();
            // The password is longer than one 32-byte block and has multibyte characters, so
            // decryption must rejoin several blocks.
            File.WriteAllLines(Path.Combine(folder, "login_data.dat"), new[] { Encrypt.EncryptRJ256(Key, IV, "user01"), Encrypt.EncryptRJ256(Key, IV, "パスワード-0123456789-0123456789") });
            string[] boxes = null;
            Windows.Run(Tool, folder, (form, messages) =>
            {
                boxes = new[] { form.Controls["textBox1"].Text, form.Controls["textBox2"].Text };
                form.Close();
            });
            Assert.Equal(new[] { "user01", "パスワード-0123456789-0123456789" }, boxes);
        }

        [Fact]
        public void RefusedOrUnreachableLoginShowsItsMessage()
        {
            Assert.Equal(new[] { "ログイン情報が正しくありません。もう一度ご確認ください。" }, ClickLogin());
            StandIns.Offline(() => Assert.Equal(new[] { "エラーが発生しました。ウイルス対策ソフトの設定やインターネット環境が正しく動作しているかご確認ください。\r\n改善が見られない場合は管理者までお問い合わせください。" }, ClickLogin()));
        }

        /// <summary>Clicks 認証 with an ID and password and gives the messages shown; the login is not enabled or saved.</summary>
        static List<string> ClickLogin()
        {
            string folder = Windows.NewFolder();
            Login login = null;
            List<string> messages = Windows.Run(Tool, folder, (form, shown) =>
            {
                // onWindow runs on every timer tick while no message box is open, so the login ==
                // null guard fills and clicks only once.
                if (login == null)
                {
                    login = (Login)form;
                    form.Controls["textBox1"].Text = "user01";
                    form.Controls["textBox2"].Text = "password";
                    // BeginInvoke runs the click after the tick handler returns, so the message
                    // box it opens is caught by a later tick.
                    form.BeginInvoke((Action)((Button)form.Controls["button1"]).PerformClick);
                }
                else if (shown.Count > 0)
                {
                    // Once a message has been collected, closing the form ends Main and Run
                    // returns.
                    form.Close();
                }
            });
            Assert.False(login.isEnable);
            Assert.False(File.Exists(Path.Combine(folder, "login_data.dat")));
            return messages;
        }
    }
}
