// Stand-in for AmazonProductAdvtApi.SignedRequestHelper, the Product Advertising API's request signer, which no
// package registry serves. Written from what AmazonAPI.GetSalesRankForAPI calls: Sign adds the access key,
// associate tag and a UTC timestamp, puts the pairs in canonical order and signs them with HMAC-SHA256.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace AmazonProductAdvtApi
{
    class SignedRequestHelper
    {
        private string accessKey;
        private byte[] secretKey;
        private string destination;
        private string associateTag;

        public SignedRequestHelper(string accessKey, string secretKey, string destination, string associateTag)
        {
            this.accessKey = accessKey;
            this.secretKey = Encoding.UTF8.GetBytes(secretKey);
            this.destination = destination;
            this.associateTag = associateTag;
        }

        /// <summary>
        /// "name=value&amp;..." の未エンコードのクエリに署名し、リクエストURLを返す
        /// </summary>
        public string Sign(string query)
        {
            SortedDictionary<string, string> pairs = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string pair in query.Split('&'))
            {
                string[] nameValue = pair.Split(new char[] { '=' }, 2);
                pairs[nameValue[0]] = nameValue.Length > 1 ? nameValue[1] : "";
            }
            pairs["AWSAccessKeyId"] = accessKey;
            pairs["AssociateTag"] = associateTag;
            pairs["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

            List<string> canonical = new List<string>();
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                canonical.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            }
            string canonicalQuery = string.Join("&", canonical);

            using (HMACSHA256 hmac = new HMACSHA256(secretKey))
            {
                byte[] signature = hmac.ComputeHash(Encoding.UTF8.GetBytes("GET\n" + destination + "\n/onca/xml\n" + canonicalQuery));
                return "http://" + destination + "/onca/xml?" + canonicalQuery + "&Signature=" + Uri.EscapeDataString(Convert.ToBase64String(signature));
            }
        }
    }
}
