/*
 * Sends key/value data as a form-encoded POST and reads the JSON reply into a code-and-message
 * object. postMethod builds the body with hashJoin, escapes square brackets and encodes it as
 * UTF-8. It sends the body with fixed headers, stores the final URL after redirects in
 * gResponseUrl and deserializes the reply; any exception yields null.
 */
namespace CyvoMex
{
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Collections;
	using System.Runtime.Serialization.Json;
	using System.Runtime.Serialization;

	/// <summary>
	/// Member names must match the reply's JSON keys, code and message, for the serializer to fill
	/// them.
	/// </summary>
	[DataContract]
	public class JsonData
	{
		[DataMember]
		public int code
		{
			get;
			set;
		}
		[DataMember]
		public string message
		{
			get;
			set;
		}
	}
	/// <summary>
	/// HTTPリモートタスク クラス
	/// </summary>
	public class HttpToJson
	{
		/// <summary>
		/// User Agent
		/// </summary>
		private string gUserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; ja; rv:1.9.2.15) Gecko/20110303 Firefox/3.6.15";

		/// <summary>
		/// ポストエンコーディング
		/// </summary>
		private Encoding gPostEncode = Encoding.UTF8;
		/// <summary>
		/// コンテンツ タイプ
		/// </summary>
		private string gContentType = "application/x-www-form-urlencoded";
		/// <summary>
		/// フォローするか
		/// </summary>
		private bool gRedirect = true;
		/// <summary>
		/// リダイレクト後のURL
		/// </summary>
		private string gResponseUrl = "";

		/// <summary>
		/// Appends each entry as key=value&amp;, so {a:1} gives "a=1&amp;" with a trailing
		/// ampersand; an empty table gives "", and order follows Hashtable enumeration.
		/// </summary>
		private string hashJoin(Hashtable ht)
		{
			string param = "";
			foreach (string key in ht.Keys)
			{
				param += string.Format("{0}={1}&", key, ht[key]);
			}
			return param;
		}



		/// <summary>
		/// Post送信
		/// </summary>
		/// <param name="url">送信URL</param>
		/// <param name="param">送信データ</param>
		/// <returns>受信データ</returns>
		public JsonData postMethod(string url, Hashtable param)
		{
			JsonData Result = null;
			string post = hashJoin(param);
			// Only brackets are percent-encoded, so a key such as x[0] is sent as x%5B0%5D.
			post = post.Replace("[", "%5B").Replace("]", "%5D");

			byte[] bytes = gPostEncode.GetBytes(post);
			try
			{
				HttpWebRequest req =
				(HttpWebRequest)WebRequest.Create(url);
				req.Proxy = null;
				req.Method = "POST";
				// This is the encoded byte count, which differs from the string length when
				// characters take several UTF-8 bytes.
				req.ContentLength = bytes.Length;
				req.ContentType = gContentType;
				req.UserAgent = gUserAgent;
				req.AllowAutoRedirect = gRedirect;
				req.Referer = url;
				req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

				using (Stream reqStream = req.GetRequestStream())
				{
					reqStream.Write(bytes, 0, bytes.Length);
				}
				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				{
					gResponseUrl = resp.ResponseUri.ToString();
					using (Stream st = resp.GetResponseStream())
					{
						DataContractJsonSerializer dcjs = new DataContractJsonSerializer(typeof(JsonData));
						Result = (JsonData)dcjs.ReadObject(st);
					}
					resp.Close();
				}
			}
			catch (System.Exception)
			{
				// Network errors, error status codes and unparseable JSON all end here as null.
				Result = null;
			}
			return Result;
		}
	}
}
