/*
 * Wraps HttpWebRequest and WebClient for GET, POST and file downloads, applying shared settings
 * held in fields and changed through the properties: response encoding, user agent, cookie
 * container, content type and redirect flag. getMethod and postMethod return the decoded response
 * body, or null on any exception, and store the final URL after redirects in responseUrl.
 * downloadSingle uses gDownload as a busy marker: while it is non-null, isDownload is true and new
 * downloadSingle calls return false without downloading. downloadFile has no exception handling,
 * so its failures reach the caller.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CyvoMex
{
	/// <summary>
	/// HTTPマネージャークラス
	/// </summary>
	public class HttpManager
	{
		private Encoding gEncode = Encoding.UTF8;
		private string gUserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; ja; rv:1.9.2.15) Gecko/20110303 Firefox/3.6.15";
		/// <summary>
		/// Encodes POST bodies; no property exposes it, so it stays UTF-8.
		/// </summary>
		private Encoding gPostEncode = Encoding.UTF8;
		/// <summary>
		/// Null by default; with no container, cookies from responses are not kept for later
		/// requests.
		/// </summary>
		private CookieContainer gCookie;
		private string gContentType = "application/x-www-form-urlencoded";
		private WebClient gDownload;
		private bool gRedirect = true;
		private string gResponseUrl = "";

		/// <summary>
		/// The setter ignores null and keeps the previous encoding.
		/// </summary>
		public Encoding encode
		{
			get { return gEncode; }
			set
			{
				if (value != null)
				{
					gEncode = value;
				}
			}
		}
		/// <summary>
		/// Null or empty values are ignored.
		/// </summary>
		public string userAgent
		{
			get { return gUserAgent; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					gUserAgent = value;
				}
			}
		}
		public CookieContainer cookie
		{
			get { return gCookie; }
			set
			{
				gCookie = value;
			}
		}
		/// <summary>
		/// Null is ignored, but an empty string is accepted.
		/// </summary>
		public string contentType
		{
			get { return gContentType; }
			set
			{
				if (value != null)
				{
					gContentType = value;
				}
			}
		}
		public bool redirect
		{
			get { return gRedirect; }
			set
			{
				gRedirect = value;
			}
		}
		public string responseUrl
		{
			get { return gResponseUrl; }
		}

		/// <summary>
		/// Builds "key=value&amp;" for each entry with a trailing "&amp;" and no URL encoding;
		/// order follows Hashtable enumeration. Example: {a:1} gives "a=1&amp;".
		/// </summary>
		string hashJoin(Hashtable ht)
		{
			string val = "";
			foreach (string key in ht.Keys)
			{
				val += string.Format("{0}={1}&" , key , ht[key]);
			}

			return val;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public string getMethod(string url)
		{
			string res = null;

			try
			{
				//送受信基本情報
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				// A null proxy sends the request directly, bypassing system proxy settings.
				req.Proxy = null;
				req.UserAgent = gUserAgent;
				req.CookieContainer = gCookie;
				req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8"; //Acceptヘッダ
				req.AllowAutoRedirect = gRedirect;
				req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

				HttpWebResponse response = (HttpWebResponse)req.GetResponse();

				//リダイレクト時のURLを取得
				gResponseUrl = response.ResponseUri.ToString();

				//クッキー
				try
				{
					string s = response.GetResponseHeader("Set-Cookie");
				}
				catch { }

				using (Stream resStream = response.GetResponseStream()) //ストリーム抽出
				{
					using (StreamReader sr = new StreamReader(resStream, gEncode))
					{
						res = sr.ReadToEnd();
					}
				}

				response.Close();
			}
			catch
			{
				res = null;
			}

			return res;
		}

		public string getMethod(string url , Hashtable param)
		{
			// The pairs are appended directly to url, so url must already end in "?" or "&"; "x?"
			// with {a:1} gives "x?a=1&".
			return getMethod(url + hashJoin(param));
		}

		/// <summary>
		/// ポスト
		/// </summary>
		/// <param name="url"></param>
		/// <param name="param"></param>
		/// <returns></returns>
		public string postMethod(string url , Hashtable param)
		{
			string res = null;
			string params_string = hashJoin(param);
			// Only square brackets are escaped: "ids[]=3&" becomes "ids%5B%5D=3&".
			params_string = params_string.Replace("[" , "%5B").Replace("]" , "%5D");
			byte[] postData = gPostEncode.GetBytes(params_string);

			try
			{
				//送受信基本情報
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				req.Proxy = null;
				req.Method = "POST";
				// The length is the encoded byte count, not the character count.
				req.ContentLength = postData.Length;
				req.ContentType = gContentType;
				req.UserAgent = gUserAgent;
				req.CookieContainer = gCookie;
				req.AllowAutoRedirect = gRedirect;
				// The Referer is the POST target URL itself.
				req.Referer = url;
				req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

				//送信ストリーム
				using (Stream stream = req.GetRequestStream())
				{
					stream.Write(postData , 0 , postData.Length); //送信
				}

				//受信
				HttpWebResponse response = (HttpWebResponse)req.GetResponse();

				//リダイレクト時のURLを取得
				gResponseUrl = response.ResponseUri.ToString();

				//クッキー
				try
				{
					string s = response.GetResponseHeader("Set-Cookie");
				}
				catch { }

				using (Stream resStream = response.GetResponseStream()) //ストリーム抽出
				{
					using (StreamReader sr = new StreamReader(resStream , gEncode))
					{
						res = sr.ReadToEnd();
					} //ディスポーズ
				}
				response.Close();
			}
			catch
			{
				res = null;
			}

			return res;
		}

		/// <summary>
		/// Copies the response one byte at a time into save_path, overwriting any existing file;
		/// returns true or throws.
		/// </summary>
		public bool downloadFile(string url , string save_path)
		{
			HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(url);
			myWebRequest.UserAgent = gUserAgent;
			myWebRequest.CookieContainer = gCookie;
			myWebRequest.AllowAutoRedirect = gRedirect;

			HttpWebResponse response = (HttpWebResponse)myWebRequest.GetResponse();

			using (Stream st = response.GetResponseStream())
			{
				using (FileStream fs = new FileStream(save_path , FileMode.Create , FileAccess.Write))
				{
					int c;
					while ((c = st.ReadByte()) != -1)
					{
						fs.WriteByte(Convert.ToByte(c));
					}
				}
			}

			return true;
		}

		public bool downloadSingle(string url , string save_path)
		{
			bool res = false;

			try
			{
				// A download already in progress makes this call return false.
				if (gDownload == null)
				{
					Uri u = new Uri(url);
					gDownload = new WebClient();
					gDownload.Proxy = null;
					// DownloadFile is synchronous, so the busy marker is cleared as soon as it
					// returns.
					gDownload.DownloadFile(u , save_path);
					res = true;
					gDownload = null;
				}
			}
			catch
			{
				res = false;
				// On failure the marker is cleared too, so a later call can retry.
				gDownload = null;
			}
			return res;
		}

		private void gDownload_DownloadFileCompleted(object sender , System.ComponentModel.AsyncCompletedEventArgs e)
		{
			gDownload = null;
		}

		/// <summary>
		/// True only while gDownload is set.
		/// </summary>
		public bool isDownload
		{
			get
			{
				if (gDownload == null) { return false; }
				return true;
			}
		}

		public void downloadCancel()
		{
			if (gDownload != null)
			{
				// Cancels the WebClient and clears the marker so downloadSingle can start again.
				gDownload.CancelAsync();
				gDownload = null;
			}
		}
	}
}
