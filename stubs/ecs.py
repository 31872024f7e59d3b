"""Stand-in for ecs.amazonaws.jp, the Product Advertising API that AmazonAPI.GetSalesRankForAPI asks (GET /onca/xml,
Operation=ItemLookup). Answers from store.json's products and checks each request's Signature, keyed by the secret key
ECS_SECRET_KEY. Errors are answered with status 200, in Items/Request/Errors."""
import base64
import hashlib
import hmac
import os
from urllib.parse import quote, unquote, urlsplit
from xml.sax.saxutils import escape

from store import PRODUCTS

SECRET_KEY = os.environ.get("ECS_SECRET_KEY", "").encode()
NAMESPACE = "http://webservices.amazon.com/AWSECommerceService/2009-07-01"


def signature(pairs):
    canonical = "&".join(quote(name, safe="-_.~") + "=" + quote(value, safe="-_.~") for name, value in sorted(pairs))
    digest = hmac.new(SECRET_KEY, ("GET\necs.amazonaws.jp\n/onca/xml\n" + canonical).encode(), hashlib.sha256)
    return base64.b64encode(digest.digest()).decode()


def browse_node(path):
    ancestors = "<Ancestors>" + browse_node(path[1:]) + "</Ancestors>" if path[1:] else ""
    return "<BrowseNode><Name>" + escape(path[0]) + "</Name>" + ancestors + "</BrowseNode>"


def item(asin, product):
    images = "".join("<{0}Image><URL>{1}._SL{2}_.jpg</URL></{0}Image>".format(size, product["image"], pixels)
                     for size, pixels in (("Small", 75), ("Medium", 160), ("Large", 500)))
    return ("<Item><ASIN>{0}</ASIN><DetailPageURL>http://www.amazon.co.jp/gp/product/{0}/</DetailPageURL>"
            "<SalesRank>{1}</SalesRank>{2}<BrowseNodes>{3}</BrowseNodes></Item>"
            .format(asin, product["rank"], images, browse_node(product["path"])))


def handle(method, path, body):
    url = urlsplit(path)
    if url.path != "/onca/xml":
        return 404, "text/plain", b""
    pairs = [tuple(unquote(part) for part in pair.split("=", 1)) for pair in url.query.split("&") if "=" in pair]
    query = dict(pairs)
    asin = query.get("ItemId", "")
    if query.get("Signature") != signature([pair for pair in pairs if pair[0] != "Signature"]):
        error = ("SignatureDoesNotMatch", "The request signature we calculated does not match the signature you provided.")
    elif query.get("Operation") != "ItemLookup" or asin not in PRODUCTS:
        error = ("AWS.InvalidParameterValue", asin + " is not a valid value for ItemId. Please change this value and retry your request.")
    else:
        error = None
    request = "<Request><IsValid>True</IsValid>{}</Request>".format(
        "<Errors><Error><Code>{}</Code><Message>{}</Message></Error></Errors>".format(*map(escape, error)) if error else "")
    items = request + (item(asin, PRODUCTS[asin]) if not error else "")
    xml = '<?xml version="1.0" encoding="UTF-8"?><ItemLookupResponse xmlns="{}"><Items>{}</Items></ItemLookupResponse>'
    return 200, "text/xml; charset=UTF-8", xml.format(NAMESPACE, items).encode()
