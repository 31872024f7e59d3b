/*
 * Checks AmazonAPI against fixed seller, product and offer data served to the tests: listing a
 * seller's ASINs, checking an ASIN, collecting offers, summarising them and reading the sales
 * rank. Each offer is a tab-separated price, category and stock keyed by seller. ListToData
 * reduces these to the lowest price and counts. The last test also stops the servers through
 * StandIns.Offline, to see that the rank call gives up with an error.
 */
using System.Collections;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CyvoMex;
using Xunit;

namespace Amastock.Tests
{
    public class AmazonAPITests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so no AmazonAPI state carries from
        /// one test to the next.
        /// </summary>
        readonly AmazonAPI api = new AmazonAPI();

        [Fact]
        public void ListsEveryAsinOfASeller()
        {
            Assert.Equal(new[] { "B00PAN0001", "B00KETTLE1", "B00KNIFE01", "B00POT0001", "B00TOY0001" }, api.getSellerItems("A1KITCHEN"));
        }

        [Fact]
        public void ChecksThatTheProductExists()
        {
            Assert.True(api.CheckAsin("B00PAN0001"));
        }

        [Fact]
        public void CollectsEveryOfferWithItsStock()
        {
            Hashtable offers = api.AsinToData("B00PAN0001", new CookieContainer());
            Assert.Equal(12, offers.Count);
            Assert.Equal("2150\tホーム＆キッチン\t12", offers["A2MARKET"]);
            Assert.Equal("12800\tホーム＆キッチン\t999", offers["A12MART"]);
        }

        [Fact]
        public void SummarisesTheOffers()
        {
            Hashtable offers = api.AsinToData("B00KETTLE1", new CookieContainer());
            Hashtable data = api.ListToData(offers);
            Assert.Equal(new object[] { 3300, 6, 2, "ホーム＆キッチン" }, new[] { data["lowwer_price"], data["total_count"], data["fba_count"], data["category"] });
            // ListToString joins entries with '%'. Hashtable order is not fixed, so the parts are
            // sorted before comparing.
            Assert.Equal(new[] { "A1KITCHEN\t3480\t5", "A2MARKET\t3300\t1" }, api.ListToString(offers).Split('%').OrderBy(s => s, System.StringComparer.Ordinal));
        }

        [Fact]
        public void GetsTheSalesRankFromTheApi()
        {
            Hashtable rank = api.GetSalesRankForAPI("B00PAN0001");
            Assert.Equal("152\thttp://images.example/I/pan._SL500_.jpg\tホーム＆キッチン", Assert.Single(rank.Values.Cast<string>()));
            Assert.Equal("B00PAN0001", Assert.Single(rank.Keys.Cast<string>()));
        }

        [Fact]
        public void UnknownSellersAsinsUnpricedOffersAndUnreachableApi()
        {
            Assert.Empty(api.getSellerItems("A0NOBODY"));
            Assert.False(api.CheckAsin("B00NOTHING"));
            Assert.Equal("B00NOTHING is not a valid value for ItemId. Please change this value and retry your request.", api.GetSalesRankForAPI("B00NOTHING")["error"]);
            Hashtable data = api.ListToData(new Hashtable { { "A", "0\tおもちゃ\t5" }, { "B", "-\tおもちゃ\t3" }, { "C", "900\tおもちゃ\t2" } });
            // The offers priced "0" and "-" do not set the lowest price, so it comes out as 900
            // from C.
            Assert.Equal(new object[] { 900, 2, 3 }, new[] { data["lowwer_price"], data["total_count"], data["fba_count"] });
            StandIns.Offline(() =>
            {
                Task<Hashtable> rank = Task.Run(() => api.GetSalesRankForAPI("B00PAN0001"));
                // The 30-second wait keeps a retry loop from hanging the run. Once the servers are
                // down, the call must end with error "503".
                Assert.True(rank.Wait(30000), "GetSalesRankForAPI kept retrying");
                Assert.Equal("503", rank.Result["error"]);
            });
        }
    }
}
