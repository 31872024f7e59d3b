/*
 * Authenticates a tool ID and password against a remote API with two posts. The first asks for a
 * session, and its message is encrypted with the stored key and IV. The second sends that session,
 * the ID and the encrypted password. On code 200 the form saves the encrypted ID and password to
 * login_data.dat, which the constructor decrypts to prefill the fields, then sets isEnable and
 * closes.
 */
using System;
using System.Windows.Forms;

using System.Collections;
using MagicPlus_Lib;

namespace CyvoMex
{
    /// <summary>
    /// ツールIDとPWでログイン認証を行う
    /// </summary>
    public partial class Login : Form
    {
        private string API_PATH = "http://auth.example/api/";
        // 接続できない時やその他のエラー時の表示
        private const string ERROR_MESSAGE = "エラーが発生しました。ウイルス対策ソフトの設定やインターネット環境が正しく動作しているかご確認ください。\r\n改善が見られない場合は管理者までお問い合わせください。";

        /// <summary>
        /// Stays false until a check returns code 200, and every other outcome sets it back to
        /// false.
        /// </summary>
        public bool isEnable = false;

        /// <summary>
        /// This one key and IV encrypt the session, the posted password and the saved file, and
        /// decrypt that file.
        /// </summary>
        String sKy = "ENCRYPTION_KEY_PLACEHOLDER_32CHR"; // キー（32bytes）
        String sIV = "ENCRYPTION_IV_PLACEHOLDER_32CHRS"; // 初期化ベクトル（32bytes）
    
        public Login()
        {
            InitializeComponent();

            // データ取得
            string path = "login_data.dat";
            if (System.IO.File.Exists(path))
            {
                string[] txt = System.IO.File.ReadAllLines(path);
                // Only a file of exactly two lines, ID then password, is used. Anything else
                // leaves the fields empty.
                if (txt.Length == 2)
                {

                    string name = Encrypt.DecryptRJ256(sKy, sIV, txt[0]);
                    string pw = Encrypt.DecryptRJ256(sKy, sIV, txt[1]);
                    textBox1.Text = name;
                    textBox2.Text = pw;
                }
            }
        }


        private void button1_Click(object sender, EventArgs e)
        {
            // セッション作成
            Hashtable param = new Hashtable();
            param["mode"] = "session";

            // アクセス
            HttpToJson web = new HttpToJson();

            JsonData data = web.postMethod(API_PATH, param);
            if (data == null)
            {
                MessageBox.Show(ERROR_MESSAGE);
                return;
            }

            string session = data.message;
            session = Encrypt.EncryptRJ256(sKy, sIV, session);

            // ログイン認証
            param = new Hashtable();
            param["mode"] = "check";
            param["session"] = Uri.EscapeDataString(session);
            param["login_id"] = Uri.EscapeDataString(this.textBox1.Text);
            param["login_pw"] = Uri.EscapeDataString(Encrypt.EncryptRJ256(sKy, sIV, this.textBox2.Text));

            // アクセス（受信できない時はコード0でエラー表示へ）
            data = web.postMethod(API_PATH, param) ?? new JsonData();

            // A null response was replaced by a default JsonData, so it reaches the last branch
            // and shows ERROR_MESSAGE.
            if (data.code == 401)
            {
                isEnable = false;
                MessageBox.Show("ログイン情報が正しくありません。もう一度ご確認ください。");
            }
            else if (data.code == 402)
            {
                isEnable = false;
                MessageBox.Show("ご利用のIDは現在利用できません。管理者までお問い合わせください。");
            }
            else if (data.code == 200)
            {
                // ファイルに保存
                System.IO.File.WriteAllLines("login_data.dat", new string[] { Encrypt.EncryptRJ256(sKy, sIV, this.textBox1.Text), Encrypt.EncryptRJ256(sKy, sIV, this.textBox2.Text) });

                isEnable = true;
                Close();
            }
            else
            {
                isEnable = false;
                MessageBox.Show(ERROR_MESSAGE);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            string str = Encrypt.EncryptRJ256(sKy, sIV, "暗号化するテキスト!!!");
            textBox1.Text = str;
        }

    }
}
