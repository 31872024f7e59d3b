"""Stand-in for amazon.co.jp and www.amazon.co.jp, the store's pages that AmazonAPI reads, each built from store.json
in the form AmazonAPI parses. store.json holds the products (ASIN: sales rank, image URL, category path from the
product's own category up to the top) and the offers (ASIN, seller id, offer id, price, stock); a seller's listing is
the ASINs it offers, in that file's order."""
import json
import os
import re
import uuid
from urllib.parse import parse_qs, urlsplit

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "store.json"), encoding="utf-8") as f:
    DATA = json.load(f)
PRODUCTS = DATA["products"]
OFFERS = DATA["offers"]
LISTING_PAGE = 2  # ASINs on one page of a seller's listing


def page(body, status=200, encoding="utf-8"):
    return status, "text/html; charset=" + encoding, ("<html><body>" + body + "</body></html>").encode(encoding)


def fields(text):
    return {name: values[0] for name, values in parse_qs(text).items()}


def listing(seller):
    return list(dict.fromkeys(asin for asin, offer_seller, *_ in OFFERS if offer_seller == seller))


def offer_listing(asin, start):
    offers = [offer for offer in OFFERS if offer[0] == asin][start:start + 10]
    rows = "".join(
        '<div class="olpOffer"><span class="a-size-large a-color-price olpOfferPrice a-text-bold">￥ {:,}</span>'
        '<h3 class="olpSellerName"><a href="/gp/aag/main/ref=olp_merch_name_{}?ie=UTF8&amp;asin={}&amp;seller={}">{}</a>'
        '</h3></div>'.format(price, start + k + 1, asin, seller, seller)
        for k, (_, seller, _, price, _) in enumerate(offers))
    return page("<span id='nav-search-in-content'>{}</span>{}".format(PRODUCTS[asin]["path"][-1], rows))


def add_to_cart(form):
    offer = next((o for o in OFFERS if o[0] == form.get("ASIN") and o[2] == form.get("offerListingID")), None)
    if offer is None:
        text = "この出品は現在ご購入いただけません。"
    elif int(form.get("quantity", "1")) > offer[4]:
        text = "この商品は、{}点のご注文に制限させていただいております。".format(offer[4])
    else:
        text = "カートに追加されました。"
    return page("<p>" + text + "</p>", encoding="shift_jis")


def handle(method, path, body):
    url = urlsplit(path)
    query = fields(url.query)
    if method == "POST" and url.path == "/gp/product/handle-buy-box/ref=dp_start-bbf_1_glance":
        return add_to_cart(fields(body.decode()))
    if url.path == "/gp/aag/ajax/searchResultsJson.html":
        start = (int(query.get("currentPage", "1")) - 1) * LISTING_PAGE
        return 200, "application/json", json.dumps(listing(query.get("seller"))[start:start + LISTING_PAGE]).encode()
    if url.path == "/gp/aag/main/":
        asins = listing(query.get("seller"))
        return page("<h1>{}</h1>{}".format(query["seller"], " ".join(asins))) if asins else page("", 404)
    product = re.fullmatch(r"/gp/(product|offer-listing)/(\w+)/(.*)", url.path)
    if not product or product.group(2) not in PRODUCTS:
        return page("", 404)
    kind, asin, ref = product.groups()
    if kind == "offer-listing":
        return offer_listing(asin, int(query.get("startIndex", "0")))
    if ref == "ref=ox_sc_act_title_1":
        offer = next((o for o in OFFERS if o[0] == asin and o[1] == query.get("smid")), None)
        if offer is None:
            return page("", 404)
        return page('<form><input type="hidden" name="session-id" value="{}">'
                    '<input type="hidden" name="offerListingID" value="{}"></form>'.format(uuid.uuid4().hex, offer[2]))
    return page("<h1>{}</h1>".format(asin))
