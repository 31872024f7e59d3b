/*
 * Drives both HttpManager classes, the tool's and the one reached through the Launcher alias, with
 * the calls their callers make. These are a GET with and without extra parameters, a Shift_JIS
 * POST, file downloads and a missing page. A second test checks HttpToJson's POST and
 * AmazonAPI.ConvertEncoding.
 */
extern alias Launcher;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using CyvoMex;
using Xunit;

namespace Amastock.Tests
{
    public class HttpTests
    {
        const string Product = "http://www.amazon.co.jp/gp/product/B00PAN0001/";

        [Fact]
        public void BothHttpManagersAsTheirCallersUseThem()
        {
            // dynamic lets one loop call members the two types share by name, since they have no
            // common type.
            foreach (dynamic web in new object[] { new HttpManager(), new Launcher::CyvoMex.HttpManager() })
            {
                web.cookie = new CookieContainer();
                string page = web.getMethod(Product);
                Assert.Contains("B00PAN0001", page);
                Assert.Contains("A12MART", web.getMethod("http://www.amazon.co.jp/gp/offer-listing/B00PAN0001/ref=olp_prime_new?", new Hashtable { { "startIndex", "10" } }));
                // The encoding is set before the POST, whose form data and reply use it.
                web.encode = Encoding.GetEncoding("SJIS");
                Assert.Contains("カートに追加されました", web.postMethod("http://www.amazon.co.jp/gp/product/handle-buy-box/ref=dp_start-bbf_1_glance", new Hashtable { { "ASIN", "B00PAN0001" }, { "offerListingID", "pan12" }, { "quantity", "999" } }));
                string file = Path.GetTempFileName();
                Assert.True(web.downloadFile(Product, file));
                Assert.Equal(page, File.ReadAllText(file));
                File.Delete(file);
                // A missing page makes downloadSingle return false.
                Assert.False(web.downloadSingle("http://www.amazon.co.jp/gp/product/B00NOTHING/", file));
                Assert.True(web.downloadSingle(Product, file));
                // After a finished download isDownload is false, so downloadCancel must leave the
                // written file as it is.
                Assert.False(web.isDownload);
                web.downloadCancel();
                Assert.Equal(page, File.ReadAllText(file));
                // For a missing page getMethod returns null instead of throwing.
                Assert.Null(web.getMethod("http://www.amazon.co.jp/gp/product/B00NOTHING/"));
            }
        }

        [Fact]
        public void JsonPostAndEncodingConversion()
        {
            JsonData session = new HttpToJson().postMethod("http://auth.example/api/", new Hashtable { { "mode", "session" } });
            Assert.Equal(200, session.code);
            Assert.NotEmpty(session.message);
            Assert.Null(new HttpToJson().postMethod("http://auth.example/nothing/", new Hashtable()));
            // Text that Shift_JIS can hold comes back unchanged from the conversion.
            Assert.Equal("カートに追加されました", AmazonAPI.ConvertEncoding("カートに追加されました", Encoding.UTF8, Encoding.GetEncoding("SJIS")));
        }
    }
}
