/*
 * Reads the local version number from version.txt, asks the server for the current one, and either
 * starts Amastock.exe directly or updates it first. A network failure, empty reply or non-integer
 * version shows a message and exits without starting the tool. When the server's number is higher,
 * the new build is downloaded beside the exe, version.txt is rewritten, the old exe is deleted and
 * the download is renamed into its place before launch.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using CyvoMex;

namespace AmastockLuncher
{
    static class Program
    {
		[STAThread]
		static void Main()
		{
			string localVersion = File.ReadAllText("version.txt");

			//########################################################
			//バージョンチェック
			//########################################################
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			HttpManager req = new HttpManager();
			// getMethod returns null on any exception, including HTTP error statuses, so the check
			// below covers both a lost connection and an empty body.
			string nowVersion = req.getMethod("http://launcher-updates.example/api_amastock/version.php?mode=free");

			//接続エラー
			if (string.IsNullOrEmpty(nowVersion))
			{
				MessageBox.Show("インターネットに接続が出来ません。\r\n本ツールはインターネット環境が必須です。\r\n接続状態をご確認下さい。");
				return;
			}

			int localVersionInt = 0;
			int nowVersionInt = 0;

			//不正なバージョン文字列
			try
			{
				// int.Parse accepts leading and trailing white space, so a trailing newline in
				// version.txt still parses.
				localVersionInt = int.Parse(localVersion);
				nowVersionInt = int.Parse(nowVersion);
			}
			catch
			{
				MessageBox.Show("バージョン情報が不正です。\r\nこのエラーが続く場合は管理者にお問い合わせ下さい。");
				return;
			}

			//新しいバージョンが無い
			if (localVersionInt >= nowVersionInt){
				// Equal versions, such as 5 and 5, or a local number above the server's, launch
				// with no update.
				Process.Start("Amastock.exe");
				return;
			}

			//アップデート
			MessageBox.Show("Amastockの最新バージョンがあります。\r\nツールを最新の環境に保つため更新作業をを行います。\r\nアップデートには時間がかかる場合があります。\r\nこの画面が閉じた後しばらくお待ち下さい。\r\nアップデート完了後にツールは自動的に起動します。");

			// Downloading to a separate name leaves Amastock.exe untouched if downloadSingle fails
			// and returns false.
			string savePath = "Amastock.dll";
			string oldPath = "Amastock.exe";

			//ダウンロード
			if (req.downloadSingle("http://launcher-updates.example/api_amastock/update/" + nowVersion + "/tool.dll" , savePath)){

				// The parsed number is written back, so a server reply of " 7\n" is stored as "7".
				File.WriteAllText("version.txt" , nowVersionInt.ToString());
				File.Delete(oldPath);

				//リネーム
				File.Move(savePath , oldPath);

				//起動
				Process.Start("Amastock.exe");
			}
		}
    }
}
