/*
 * Wraps HttpWebRequest and WebClient for page fetches, form posts and file downloads, using
 * settings held on the instance: response encoding, user agent, cookie container, content type and
 * redirect behaviour. getMethod and postMethod apply these settings to each request and record the
 * final URL after redirects in responseUrl. They return the body as a string, or null on any
 * exception, so callers check for null instead of catching. The cookie container is the state
 * carried from one request to the next, and giving one container to several instances makes them
 * share a session.
 */
using System;
using System.Text;
using System.Collections;
using System.Net;
using System.IO;

namespace CyvoMex
{
    /// <summary>
    /// Webリクエストを管理する
    /// </summary>
    public class HttpManager
    {
        /// <summary>
        /// GETの時の取得エンコード
        /// </summary>
        private Encoding gEncode = Encoding.UTF8;
        /// <summary>
        /// Used to decode both GET and POST responses. Assigning null is ignored, so it is never
        /// null.
        /// </summary>
        public Encoding encode
        {
            get
            {
                return gEncode;
            }
            set
            {
                if (value != null)
                {
                    gEncode = value;
                }
            }
        }

        /// <summary>
        /// UA
        /// </summary>
        private string gUserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; ja; rv:1.9.2.15) Gecko/20110303 Firefox/3.6.15";
        /// <summary>
        /// Null or empty values are ignored, so the Firefox default remains.
        /// </summary>
        public string userAgent
        {
            get
            {
                return gUserAgent;
            }
            set
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    gUserAgent = value;
                }
            }
        }

        private CookieContainer gCookie;
        /// <summary>
        /// There is no default container. While it is null, requests go out without one and cookies
        /// set by responses are not kept.
        /// </summary>
        public CookieContainer cookie
        {
            get
            {
                return gCookie;
            }
            set
            {
                gCookie = value;
            }
        }

        /// <summary>
        /// POST型
        /// </summary>
        private Encoding gPostEncode = Encoding.UTF8;
        private string gContentType = "application/x-www-form-urlencoded";
        /// <summary>
        /// Assigning null is ignored, so postMethod always sends some content type.
        /// </summary>
        public string contentType
        {
            get
            {
                return gContentType;
            }
            set
            {
                if (value != null)
                {
                    gContentType = value;
                }
            }
        }

        /// <summary>
        /// リダイレクトするかTRUE/FALSE
        /// </summary>
        private bool gRedirect = true;
 
        /// <summary>
        /// Copied into AllowAutoRedirect by getMethod, postMethod and downloadFile. It does not
        /// affect downloadSingle.
        /// </summary>
        public bool redirect
        {
            get
            {
                return gRedirect;
            }
            set
            {
                gRedirect = value;
            }
        }
        

        /// <summary>
        /// リクエストしたのち渡ったページの最終ページ
        /// </summary>
        private string gResponseUrl = "";
        /// <summary>
        /// Updated only after a response arrives. After a failed request it still holds the
        /// previous URL, or the empty string.
        /// </summary>
        public string responseUrl
        {
            get
            {
                return gResponseUrl;
            }
        }

        ////連想配列をクエリストリングに変換する
        private string hashJoin(Hashtable ht)
        {
            // Writes key=value& for every entry without escaping, so {a:1, b:2} gives a=1&b=2&, in
            // Hashtable order and with a trailing &. A key that is not a string throws
            // InvalidCastException in the foreach.
            string param = "";
            foreach (string key in ht.Keys)
            {
                param += String.Format("{0}={1}&", key, ht[key]);
            }
            return param;
        }

        /// <summary>
        /// getで指定したURLのHTMLを解析します。
        /// 戻り値はHTMLソースです。
        /// </summary>
        /// <param name="url">URL</param>
        public string getMethod(string url)
        {
            // html stays null unless the whole request and read succeed. Any exception, including
            // an HTTP error status, ends in the catch.
            string html = null;
            try
            {
                // 指定したURLへのHttpWebRequestオブジェクトを作成
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                // プロキシオブジェクトを作成(nullで直接接続に)
                req.Proxy = null;
                // User-Agentの設定(端末判定の時)
                req.UserAgent = gUserAgent;
                // クッキーの設定
                req.CookieContainer = gCookie;
                // 受け取りたいデータの形式を指定
                req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";

                // 自動でリダイレクトする場合
                req.AllowAutoRedirect = gRedirect;



                // With decompression on, gzip or deflate bodies are decoded before the
                // StreamReader reads them.
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // HttpWebResponseオブジェクトにリクエストを送り
                // requested_urlのWebサーバから受信したデータを格納
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                // URLを保存
                gResponseUrl = res.ResponseUri.ToString();

                // 応答で変更されたクッキーの情報を取得
                try
                {
                    string newCookieString = res.GetResponseHeader("Set-Cookie");
                }
                catch
                {
                }
                //応答データを受信するためのStreamを取得
                using (Stream resStream = res.GetResponseStream())
                {
                    //文字コードを指定~
                    using (StreamReader sr = new StreamReader(resStream, gEncode))
                    {
                        //指定したエンコードで、文字列として受信
                        html = sr.ReadToEnd();
                    }
                }
                //閉じる~
                res.Close();
            }
            catch
            {
                html = null;
            }

            return html;
        }

        /// <summary>
        /// getで指定したURLのHTMLを解析します。
        /// 戻り値はHTMLソースです。
        /// </summary>
        /// <param name="url">URL</param>
        public string getMethod(string url, Hashtable param)
        {
            return getMethod(url + hashJoin(param));
        }

        /// <summary>
        /// postで指定したURLのHTMLを解析します。
        /// 連想配列で渡されます。
        /// 戻り値はHTMLソースです。
        /// </summary>
        /// <param name="url">URL</param>
        public string postMethod(string url, Hashtable param)
        {
            string html = null;

            // 連想配列を&区切りに
            string postString = hashJoin(param);
            // Only square brackets are percent-escaped here. Other reserved characters pass
            // through, so callers must escape values themselves.
            postString = postString.Replace("[", "%5B").Replace("]", "%5D");
            // バイト配列型に変形
            byte[] postDataBytes = gPostEncode.GetBytes(postString);

            // The body is encoded before the request exists, using gPostEncode. That field has no
            // setter and stays UTF-8, while encode only decodes the response.
            try
            {
                // POST送信先のURLの作成
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                // プロキシオブジェクトを作成(nullで直接接続に)
                req.Proxy = null;
                // リクエストのメソッドをPOSTに設定
                req.Method = "POST";
                // POST送信するデータの長さを指定
                req.ContentLength = postDataBytes.Length;
                // ContentTypeを"application/x-www-form-urlencoded"にする
                req.ContentType = gContentType;
                // User-Agentの設定(端末判定の時)
                req.UserAgent = gUserAgent;
                // クッキーの設定
                req.CookieContainer = gCookie;
                // 自動でリダイレクトする場合
                req.AllowAutoRedirect = gRedirect;

                req.Referer = url;

                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                // リクエストストリームを取得し、POSTデータを書き込む
                using (Stream reqStream = req.GetRequestStream())
                {
                    // The number of bytes written must equal the ContentLength set above;
                    // HttpWebRequest rejects a mismatch.
                    reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                }

                // HttpWebResponseオブジェクトにリクエストを送り
                // requested_urlのWebサーバから受信したデータを格納

                HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                // URLを保存
                gResponseUrl = res.ResponseUri.ToString();

                // 応答で変更されたクッキーの情報を取得
                try
                {
                    string newCookieString = res.GetResponseHeader("Set-Cookie");
                }
                catch
                {
                }

                //応答データを受信するためのStreamを取得
                using (Stream resStream = res.GetResponseStream())
                {
                    //文字コードを指定~
                    using (StreamReader sr = new StreamReader(resStream, gEncode))
                    {
                        //指定したエンコードで、文字列として受信
                        html = sr.ReadToEnd();
                    }
                }

                //閉じる~
                res.Close();
            }
            catch
            {
                html = null;
            }

            return html;
        }

        /// <summary>
        /// URLからファイルをダウンロードする
        /// リファラ等の設定可能
        /// </summary>
        /// <param name="url"></param>
        /// <param name="save_path"></param>
        public bool downloadFile(string url, string save_path)
        {
            // 指定したURLへのHttpWebRequestオブジェクトを作成
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // User-Agentの設定(端末判定の時)
            req.UserAgent = gUserAgent;
            // クッキーの設定
            req.CookieContainer = gCookie;
            // 自動でリダイレクトする場合
            req.AllowAutoRedirect = gRedirect;



            // HttpWebResponseオブジェクトにリクエストを送り
            // requested_urlのWebサーバから受信したデータを格納
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            // This method has no catch, so network and file errors reach the caller. When it does
            // return, it returns true.
            using (Stream fs = res.GetResponseStream())
            {
                // FileMode.Create overwrites any existing file at save_path.
                using (FileStream bw = new FileStream(save_path, FileMode.Create, FileAccess.Write))
                {
                    // 1バイトずつ取得し、保存
                    int b;
                    while ((b = fs.ReadByte()) != -1)
                    {
                        bw.WriteByte(Convert.ToByte(b));
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// gDownload is non-null only while downloadSingle's synchronous DownloadFile runs.
        /// isDownload and downloadCancel read it.
        /// </summary>
        WebClient gDownload = null;
        /// <summary>
        /// ダウンロード要求毎にクラスを生成してから行う実装
        /// </summary>
        public bool downloadSingle(string url, string save_path)
        {
            bool flag = false;
            try
            {
                // If a download is already running on this instance, the call does nothing and
                // returns false.
                if (gDownload == null)
                {
                    Uri uri = new Uri(url);
                    gDownload = new WebClient();
                    gDownload.Proxy = null;
                    gDownload.DownloadFile(uri, save_path);
                    flag = true;
                    // gDownload is cleared on both success and failure, so the next call can start
                    // a new download.
                    gDownload = null;
                }
            }
            catch
            {
                flag = false;
                gDownload = null;
            }
            return flag;
        }

        private void gDownload_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            gDownload = null;
        }

        public bool isDownload
        {
            get
            {
                if (gDownload == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Clears gDownload, so isDownload turns false and a later downloadSingle can start.
        /// </summary>
        public void downloadCancel()
        {
            if (gDownload != null)
            {
                gDownload.CancelAsync();
                gDownload = null;
            }
        }

    }
}
