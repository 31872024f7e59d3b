/*
 * Collects product and seller data from the Amazon Japan store, partly by reading its web pages
 * and partly through the signed Product Advertising API. AsinToData pages through an item's
 * new-offer listing with GetSellers, ten offers at a time, and calls GetStock once for each seller
 * not yet seen. The result maps each seller ID to price, category and stock joined by tabs.
 * ListToData turns that table into a summary and ListToString into a %-separated string. The page
 * requests share the caller's CookieContainer, so the listing, product and cart requests run in
 * one cookie session. GetSalesRankForAPI signs an ItemLookup request and retries FetchSalesRank
 * while it reports "503".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq; // XElement
using System.Net;
using System.Text.RegularExpressions;
using System.Collections;


namespace CyvoMex
{
    /// <summary>
    /// Holds no instance state; every method creates its own HttpManager, so calls only affect each
    /// other through a CookieContainer the caller passes in.
    /// </summary>
    class AmazonAPI
    {
        //==================================================================================================
        //　【AWSアクセスキー】
        //==================================================================================================
        private const string AWS_ACCESS_KEY = "YOUR_AWS_ACCESS_KEY";
        /// <summary>
        /// The access key, secret key, API host and associate tag are all passed to
        /// SignedRequestHelper in GetSalesRankForAPI to sign each API request.
        /// </summary>
        private const string AWS_SECRET_KEY = "YOUR_AWS_SECRET_KEY";
        private const string DESTINATION = "ecs.amazonaws.jp";
        private const string ASSOCIATE_TAG = "YOUR_ASSOCIATE_TAG";
        /// <summary>
        /// GetSellers and GetStock send this desktop user agent in place of HttpManager's default.
        /// </summary>
        private const string USER_AGENT = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:38.0) Gecko/20100101 Firefox/38.0";

        /// <summary>
        /// セラーIDを渡して、出品しているASINのリストを返す
        /// </summary>
        public string[] getSellerItems(string seller_id)
        {
            // Pages start at 1 and are requested until getSellerItem returns null, on a failed
            // request or an empty array. For example, if pages 1 and 2 give 20 and 5 ASINs and
            // page 3 gives "[]", the result holds 25.
            int page = 1;
            string[] list = null;
            List<string> all_list = new List<string>();
            do
            {
                list = getSellerItem(seller_id, page);
                page++;
                if (list != null)
                {
                    all_list.AddRange(list);
                }

            } while (list != null);

            return all_list.ToArray();
        }

        /// <summary>
        /// セラーIDを渡して、出品しているASINのリストを返す
        /// </summary>
        public string[] getSellerItem(string seller_id, int page)
        {
            string url = "http://amazon.co.jp/gp/aag/ajax/searchResultsJson.html?seller=" + seller_id + "&currentPage=" + page + "&useMYI=0";

            // Each page gets a new HttpManager and an empty cookie container. The seller's main
            // page is requested first, so the JSON request carries whatever cookies that page set.
            HttpManager web = new HttpManager();
            CookieContainer cookie = new CookieContainer();
            web.cookie = cookie;

            web.getMethod("http://www.amazon.co.jp/gp/aag/main/?ie=UTF8&isAmazonFulfilled=0&seller="+seller_id);

            string source = web.getMethod(url);
            if (source == null)
            {
                return null;
            }
            // テキスト変換
            source = source.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("\n", "").Trim();
            // The body is read as a flat JSON array of strings. With brackets, quotes and newlines
            // removed, ["B001", "B002"] becomes B001, B002. An empty array leaves an empty string,
            // and returning null for it ends the loop in getSellerItems.
            if (string.IsNullOrEmpty(source) == true)
            {
                return null;
            }

            // Splitting on commas and trimming each piece keeps the spaces that followed the
            // commas out of the ASINs.
            string[] items = source.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = items[i].Trim();
            }

            return items;
        }

        /// <summary>
        /// ASINが有効なものかチェック
        /// </summary>
        public bool CheckAsin(string asin)
        {
            // The ASIN counts as valid only when the product page request succeeds. getMethod
            // returns null on any exception, and that includes HTTP error statuses such as 404,
            // which GetResponse raises as a WebException.
            string url = "http://www.amazon.co.jp/gp/product/" + asin + "/";
            HttpManager web = new HttpManager();
            string html = web.getMethod(url);

            if (html == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 単価リストを%区切りの文字列に変換
        /// </summary>
        public string ListToString(Hashtable userList)
        {
            // Each value must be price, category and stock separated by tabs, as AsinToData builds
            // it. Only the price and the stock are kept, so seller → "1200\tToys\t5" becomes
            // "seller\t1200\t5", and entries are joined with %. A value with fewer than three
            // fields throws IndexOutOfRangeException. The order follows Hashtable enumeration, not
            // insertion.
            string users = "";
            foreach (DictionaryEntry entry in userList)
            {
                string[] item = entry.Value.ToString().Split('\t');
                if (users != "")
                {
                    users += "%";
                }
                users += entry.Key + "\t" + item[0] + "\t" + item[2];
            }
            return users;
        }

        /// <summary>
        /// セラー一覧から最安値・在庫合計・セラー数・カテゴリを集計する
        /// </summary>
        public Hashtable ListToData(Hashtable userList)
        {
            Hashtable output = new Hashtable();

            // Zero means no price has been seen yet, so the first positive price is taken as the
            // lowest. If no entry has a positive price, lowwer_price stays 0.
            int lowwer = 0;
            int count = 0;
            string category = "";
            foreach (DictionaryEntry entry in userList)
            {
                string[] item = entry.Value.ToString().Split('\t');

                // 金額が0以下の場合は集計しない。但しセラーは取得継続する
                int price = 0;
                // A price that does not parse becomes -1, so the price > 0 test below leaves it
                // out of the totals.
                if (int.TryParse(item[0], out price) == false)
                {
                    price = -1;
                }
                // category is overwritten by every entry, so it ends as the category of the last
                // entry enumerated.
                category = item[1];
                int stock = 0;
                if (int.TryParse(item[2], out stock) == false)
                {
                    stock = -1;
                }
                // Example: prices 1500, 0 and 1200 with stocks 3, 10 and 2 give lowwer_price 1200
                // and total_count 5, because the zero-priced seller is skipped.
                if (price > 0)
                {
                    if (lowwer == 0)
                    {
                        lowwer = price;
                    }
                    // 最安値のセラー
                    else if (lowwer > price)
                    {
                        lowwer = price;
                    }

                    count += stock;
                }
            }

            output["lowwer_price"] = lowwer;
            output["total_count"] = count;
            // fba_count counts every entry, including those left out of the price and stock totals
            // (3 in the example above).
            output["fba_count"] = userList.Count;
            output["category"] = category;

            return output;
        }

        /// <summary>
        /// Builds seller ID → "price\tcategory\tstock" for one ASIN by calling GetSellers with
        /// startIndex 0, 10, 20 and so on. GetSellers returns an empty table on any error, so a
        /// failed page also ends the loop. Each seller added costs one GetStock request with two
        /// HTTP calls.
        /// </summary>
        public Hashtable AsinToData(string asin, CookieContainer cookie)
        {
            Hashtable output = new Hashtable();

            int offset = 0;

            while (true)
            {
                Hashtable sellers = GetSellers(asin, offset.ToString(), cookie);

                foreach (DictionaryEntry entry in sellers)
                {
                    // 価格情報をあらかじめ入れておき、取得できたら上書きする
                    if (string.IsNullOrEmpty(entry.Key.ToString()) == false)
                    {
                        // Sellers already in the table are skipped, so a seller repeated on a
                        // later page keeps its first price and triggers no second GetStock call.
                        if (!output.ContainsKey(entry.Key))
                        {
                            int stock = GetStock(asin, (string)entry.Key, cookie);
                            output[entry.Key] = entry.Value + "\t" + stock;
                        }
                    }
                }

                // A page with fewer than ten sellers is taken as the last one. For example, 23
                // offers are read at offsets 0, 10 and 20, and the third page returns 3.
                if (sellers.Count < 10)
                {
                    break;
                }

                offset += 10;
            }

            return output;
        }

        /// <summary>
        /// ASINからセラー情報を取得する
        /// </summary>
        public Hashtable GetSellers(string asin, string startIndex, CookieContainer cookie)
        {
            // Any exception is caught and yields an empty table. This includes Regex.Match
            // throwing when getMethod returned null.
            try
            {
                HttpManager web = new HttpManager();
                web.cookie = cookie;
                web.userAgent = USER_AGENT;
                string url = "http://www.amazon.co.jp/gp/offer-listing/" + asin + "/ref=olp_prime_new?ie=UTF8&condition=new&shipPromoFilter=1&startIndex=" + startIndex;
                string html = web.getMethod(url);

                Hashtable output = new Hashtable();

                // Seller IDs and prices are matched as two separate sequences and paired by
                // position, so the n-th merchant link gets the n-th offer price. Once the price
                // matches run out, NextMatch keeps returning a failed match and later sellers get
                // an empty price.
                Regex rs = new Regex(@"olp_merch_name_([0-9]+)(.*?)seller=(?<seller>.*?)""", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Match ms = rs.Match(html);

                Regex rp = new Regex(@"<span class=""a-size-large a-color-price olpOfferPrice a-text-bold"">(?<price>.*?)</span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Match mp = rp.Match(html);

                // user-agentがスマホだと動かないようだ・・・
                Regex rc = new Regex(@"<span id='nav-search-in-content'(.*?)>(?<category>.*?)</span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Match mc = rc.Match(html);
                // One category is read per page and given to every seller on it. Removing newlines
                // keeps the tab-joined value on a single line.
                string category = mc.Groups["category"].Value.Trim().Replace("\n", "");

                while (ms.Success)
                {
                    string seller = ms.Groups["seller"].Value;

                    // The value is price\tcategory, with the yen sign and thousands commas
                    // removed, so ￥1,280 becomes 1280. A seller ID matched twice keeps its last
                    // price.
                    output[seller] = mp.Groups["price"].Value.Replace("￥", "").Replace(",", "").Trim() + "\t" + category;

                    ms = ms.NextMatch();
                    mp = mp.NextMatch();
                }

                return output;
            }
            catch
            {
                return new Hashtable();
            }
        }

        // 数量を999にしてカートに入れ、注文制限のメッセージから在庫数を判定する
        /// <summary>
        /// 在庫数を取得
        /// </summary>
        public int GetStock(string asin, string seller, CookieContainer cookie)
        {
            HttpManager web = new HttpManager();
            web.cookie = cookie;
            web.userAgent = USER_AGENT;
            string url = "http://www.amazon.co.jp/gp/product/" + asin + "/ref=ox_sc_act_title_1?ie=UTF8&psc=1&smid=" + seller;
            string source = web.getMethod(url);
            // A failed product page request counts as zero stock.
            if (source == null)
            {
                return 0;
            }

            // session-id and offerListingID are taken from the hidden fields of the
            // seller-specific product page. If either field is missing, an empty value is posted.
            Hashtable param = new Hashtable();
            param["ASIN"] = asin;

            Regex ri = new Regex(@"name=""session-id"" value=""(?<session>.*?)""", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match mi = ri.Match(source);
            param["session-id"] = mi.Groups["session"].Value;


            ri = new Regex(@"name=""offerListingID"" value=""(?<offer>.*?)""", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            mi = ri.Match(source);
            param["offerListingID"] = mi.Groups["offer"].Value;

            param["quantity"] = "999";

            string url2 = "http://www.amazon.co.jp/gp/product/handle-buy-box/ref=dp_start-bbf_1_glance";
            // Only the decoding of the cart response changes to SJIS. The posted body is still
            // encoded by HttpManager's fixed UTF-8 post encoding.
            web.encode = Encoding.GetEncoding("SJIS");
            source = web.postMethod(url2, param);
            if (source == null)
            {
                return 0;
            }

            ri = new Regex(@"この商品は、(?<count>.*?)点のご注文に制限させていただいております。", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            mi = ri.Match(source);

            // There are three outcomes. The limit message gives its number, so "この商品は、3点のご注文に…"
            // yields 3. With no message but the added-to-cart text, the result is 999, the
            // quantity requested. Anything else yields 0. int.Parse on the empty group of a failed
            // match throws, and that is how the fallback is reached.
            int count = 999;
            try
            {
                count = int.Parse(mi.Groups["count"].Value);
            }
            catch
            {
                // カートに追加できる場合の対応
                if (source.Contains("追加されました"))
                {
                    count = 999;
                }
                else
                {
                    count = 0;
                }
            }

            return count;
        }


        /// <summary>
        /// ASINからランキングを取得
        /// </summary>
        public Hashtable GetSalesRankForAPI(string asin)
        {
            // The ItemLookup query is signed once, and the same signed URL is reused for every
            // attempt.
            AmazonProductAdvtApi.SignedRequestHelper helper
            = new AmazonProductAdvtApi.SignedRequestHelper(AWS_ACCESS_KEY, AWS_SECRET_KEY, DESTINATION, ASSOCIATE_TAG);

            string line = "Service=AWSECommerceService&Version=2009-07-01&Operation=ItemLookup&ResponseGroup=Large,OfferFull,Images&ItemId=" + asin;
            string requestUrl = helper.Sign(line);

            Hashtable output = new Hashtable();
            bool loopFlag = true;
            int retry = 0;
            while (loopFlag == true)
            {
                // loopFlag is cleared before each attempt and set again only when the error is
                // "503" and fewer than three retries have been used, so there are at most four
                // attempts, one second apart. retry++ runs only when the first two conditions
                // hold. Sleep blocks the calling thread.
                loopFlag = false;
                output = FetchSalesRank(requestUrl);
                // 取得できない間は1秒おきに3回まで再試行する
                if (output.Contains("error") && output["error"] == "503" && retry++ < 3)
                {
                    System.Threading.Thread.Sleep(1000);
                    loopFlag = true;
                }
            }
            return output;
        }

        /// <summary>
        /// APIにアクセスし、ランキング順位を取得する
        /// </summary>
        private Hashtable FetchSalesRank(string url)
        {
            // Returns either a single "error" entry or ASIN → "rank\timageUrl\tcategory". Any load
            // failure is reported as "503", which the caller retries. An API error reports the
            // text of the first Message element, which the caller does not retry.
            Hashtable output = new Hashtable();
            XDocument xmldoc = null;
            try
            {
                xmldoc = XDocument.Load(url);
            }
            catch (Exception)
            {
                output["error"] = "503";
                return output;
            }

            // Every lookup adds the root's namespace, because names without it would not match the
            // elements of a namespaced response.
            XNamespace ns = xmldoc.Root.Name.Namespace;

            var errors = xmldoc.Descendants(ns + "Message").ToList();
            if (errors.Any())
            {
                output["error"] = errors[0].Value;
                return output;
            }

            int items_count = xmldoc.Descendants(ns + "Item").Count();
            for (int i = 0; i < items_count; i++)
            {
                XElement elem_item = xmldoc.Descendants(ns + "Item").ElementAt(i);
                string asin = "", salesRank = "", imageUrl = "", category = "";
                try
                {
                    asin = elem_item.Descendants(ns + "ASIN").First().Value;
                }
                catch
                {
                    asin = "";
                }
                try
                {
                    salesRank = elem_item.Descendants(ns + "SalesRank").First().Value;
                }
                catch
                {
                    // An item with no SalesRank element gets "-" in place of a number.
                    salesRank = "-";
                }
                // 画像URL
                try
                {
                    // The small, medium and large image lookups each overwrite imageUrl when
                    // found, so the largest size present wins. A missing size throws from First
                    // and is skipped.
                    IEnumerable<XElement> items = elem_item.Descendants(ns + "SmallImage").Descendants(ns + "URL");
                    var item = items.First();
                    imageUrl = item.Value;
                }
                catch
                {
                }

                try
                {
                    IEnumerable<XElement> items = elem_item.Descendants(ns + "MediumImage").Descendants(ns + "URL");
                    var item = items.First();
                    imageUrl = item.Value;
                }
                catch
                {
                }

                try
                {
                    IEnumerable<XElement> items = elem_item.Descendants(ns + "LargeImage").Descendants(ns + "URL");
                    var item = items.First();
                    imageUrl = item.Value;
                }
                catch
                {
                }

                // 詳細ページURL
                try
                {
                    IEnumerable<XElement> items = elem_item.Descendants(ns + "DetailPageURL");
                    var item = items.First();
                }
                catch
                {
                }

                try
                {
                    // Walks down from the first BrowseNode through its Ancestors chain, taking the
                    // first Name at each level. The loop ends only when First throws at a missing
                    // level, so category is the last name reached, or empty if none.
                    XElement elem_node = elem_item.Descendants(ns + "BrowseNodes").First();

                    while (true)
                    {
                        elem_node = elem_node.Descendants(ns + "BrowseNode").First();

                        category = elem_node.Descendants(ns + "Name").First().Value;

                        elem_node = elem_node.Descendants(ns + "Ancestors").First();
                    }
                }
                catch
                {
                }

                // Items without an ASIN are dropped, since the ASIN is the key.
                if (asin != "")
                {
                    output[asin] = salesRank + "\t" + imageUrl + "\t" + category;
                }
            }

            return output;
        }
        /// <summary>
        /// 文字列のエンコーディングを変換する
        /// </summary>
        /// <param name="src">変換する文字列</param>
        /// <param name="inputEnc">入力エンコーディング</param>
        /// <param name="destEnc">出力エンコーディング</param>
        /// <returns>変換された文字列</returns>
        public static string ConvertEncoding(string src, Encoding inputEnc, Encoding destEnc)
        {
            //入力エンコーディングでバイト配列を作る
            byte[] srcBytes = inputEnc.GetBytes(src);
            // Converts the bytes to destEnc and decodes them with it. Characters destEnc cannot
            // represent go through its fallback, so the result can differ from src.
            byte[] destBytes = Encoding.Convert(inputEnc, destEnc, srcBytes);
            return destEnc.GetString(destBytes);
        }
    }
}
