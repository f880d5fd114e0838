#!/usr/bin/env python3
"""Stand-in for every server the programs call; none of them can be reached from here.

One HTTP server on 127.0.0.1 that the programs reach as their proxy (http_proxy/https_proxy).
For CONNECT it speaks TLS with a certificate for the asked host, signed by a CA made at start
and added to Mono's trust (cert-sync --user). It answers for:
  api.twitter.com     OAuth 1.0a sign-in (a plain sign-in service: it grants the configured user)
                      and the 1/ XML API, each call checked for a valid HMAC-SHA1 signature
  twitter.com         the older XML API with basic authentication, and plain pages
  api.klout.com       Klout scores by Twitter id
  www.weather.gov, graphical.weather.gov   NDFD forecast documents, zip lookup, icon images
  www.renterix.example                     the update check (upgrade.asp) and linked pages
  any other host                           a plain page naming the URL (links opened by users)
State comes from data.json, changes with follow, unfollow and post, and is read and set by tests
at http://127.0.0.1:PORT/_control/state (GET, POST a JSON object to replace parts of it) and
/_control/reset (POST, reload data.json).
"""
import argparse, base64, copy, datetime, hashlib, hmac, json, os, secrets, ssl, struct, subprocess
import threading, time, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, unquote, urlsplit
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
LOCK = threading.RLock()
STATE = {}
TOKENS = {}      # token -> {"secret", "user"}; request tokens have "pin"
CERTS = {}


class Reply(Exception):
    def __init__(self, status, body="", ctype="text/plain", headers=None):
        self.status, self.body, self.ctype, self.headers = status, body, ctype, headers or {}


def load_state(path):
    global STATE
    with open(path) as f:
        STATE = json.load(f)
    TOKENS.clear()
    load_tokens_from_state()


# ---------------------------------------------------------------- certificates
def make_ca(folder):
    key, ca = os.path.join(folder, "ca.key"), os.path.join(folder, "ca.crt")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30", "-keyout", key,
                    "-out", ca, "-subj", "/CN=Stand-in CA " + secrets.token_hex(4)], check=True, capture_output=True)
    subprocess.run(["openssl", "genrsa", "-out", os.path.join(folder, "host.key"), "2048"], check=True, capture_output=True)
    subprocess.run(["cert-sync", "--quiet", "--user", ca], capture_output=True)


def context_for(folder, host):
    with LOCK:
        if host not in CERTS:
            base = os.path.join(folder, host)
            ext = base + ".ext"
            with open(ext, "w") as f:
                f.write("subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n" % host)
            subprocess.run(["openssl", "req", "-new", "-key", os.path.join(folder, "host.key"), "-subj", "/CN=" + host,
                            "-out", base + ".csr"], check=True, capture_output=True)
            subprocess.run(["openssl", "x509", "-req", "-in", base + ".csr", "-CA", os.path.join(folder, "ca.crt"),
                            "-CAkey", os.path.join(folder, "ca.key"), "-CAcreateserial", "-days", "30",
                            "-extfile", ext, "-out", base + ".crt"], check=True, capture_output=True)
            ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            ctx.load_cert_chain(base + ".crt", os.path.join(folder, "host.key"))
            CERTS[host] = ctx
        return CERTS[host]


# ---------------------------------------------------------------- twitter
def tw():
    return STATE["twitter"]


def user_by(key, value):
    for u in tw()["users"]:
        if u[key].lower() == str(value).lower():
            return u
    return None


def follows(follower, followed):
    return [follower, followed] in tw()["follows"]


def twitter_date(iso):
    return datetime.datetime.fromisoformat(iso).strftime("%a %b %d %H:%M:%S +0000 %Y")


def latest_status(uid):
    mine = [s for s in tw()["statuses"] if s["user"] == uid]
    return max(mine, key=lambda s: s["created_at"]) if mine else None


def user_xml(u, with_status=False):
    followers = sum(1 for f in tw()["follows"] if f[1] == u["id"])
    xml = ("<user><id>%s</id><name>%s</name><screen_name>%s</screen_name><location>%s</location>"
           "<description>%s</description><profile_image_url>http://a0.twimg.com/%s.png</profile_image_url>"
           "<url>http://example.com/%s</url><protected>false</protected><followers_count>%d</followers_count>"
           "<created_at>Tue Apr 07 22:52:51 +0000 2009</created_at>" % (
               u["id"], escape(u["name"]), u["screen_name"], escape(u.get("location", "")),
               escape(u.get("description", "")), u["screen_name"], u["screen_name"], followers))
    status = latest_status(u["id"]) if with_status else None
    if status:
        xml += status_xml(status, None)
    return xml + "</user>"


def status_xml(s, user):
    geo = "<geo><point>%s %s</point></geo>" % (s["lat"], s["long"]) if s.get("lat") is not None else ""
    inner = user_xml(user) if user else ""
    return ("<status><created_at>%s</created_at><id>%s</id><text>%s</text><source>web</source>"
            "<truncated>false</truncated><in_reply_to_status_id></in_reply_to_status_id>"
            "<in_reply_to_user_id></in_reply_to_user_id><favorited>false</favorited>%s%s</status>" % (
                twitter_date(s["created_at"]), s["id"], escape(s["text"]), geo, inner))


def cursor_page(items, cursor):
    """Cursor -1 is the first page; next_cursor is the index of the next page, 0 after the last."""
    size = tw()["page_size"]
    start = 0 if int(cursor or -1) < 0 else int(cursor)
    nxt = start + size if start + size < len(items) else 0
    prev = -(start) if start else 0
    return items[start:start + size], nxt, prev


def oauth_enc(s):
    return quote(s, safe="-._~")


def check_signature(method, url, header, params):
    """RFC 5849 HMAC-SHA1 check; returns the oauth parameters of the header."""
    if not header.startswith("OAuth "):
        raise Reply(401, "Missing OAuth header")
    oauth = {}
    for part in header[6:].split(","):
        k, _, v = part.strip().partition("=")
        oauth[unquote(k)] = unquote(v.strip('"'))
    secret = tw()["consumers"].get(oauth.get("oauth_consumer_key"))
    if secret is None or oauth.get("oauth_signature_method") != "HMAC-SHA1":
        raise Reply(401, "Unknown consumer")
    token_secret = ""
    if oauth.get("oauth_token"):
        token = TOKENS.get(oauth["oauth_token"])
        if token is None:
            raise Reply(401, "Invalid token")
        token_secret = token.get("secret", "") if "pin" not in token else ""
    pairs = [(k, v) for k, v in oauth.items() if k not in ("oauth_signature", "realm")] + params
    norm = "&".join("%s=%s" % kv for kv in sorted((oauth_enc(k), oauth_enc(v)) for k, v in pairs))
    parts = urlsplit(url)
    base = "&".join([method, oauth_enc("%s://%s%s" % (parts.scheme, parts.hostname, parts.path)), oauth_enc(norm)])
    key = oauth_enc(secret) + "&" + oauth_enc(token_secret)
    expected = base64.b64encode(hmac.new(key.encode(), base.encode(), hashlib.sha1).digest()).decode()
    if not hmac.compare_digest(expected, oauth.get("oauth_signature", "")):
        raise Reply(401, "Invalid signature")
    return oauth


def api_twitter(req, path, params):
    p = dict(params)
    oauth = check_signature(req.command, req.url, req.headers.get("Authorization", ""), params)
    if path == "/oauth/request_token":
        token = "rt" + secrets.token_hex(8)
        TOKENS[token] = {"pin": None, "user": None}
        return "oauth_token=%s&oauth_token_secret=%s&oauth_callback_confirmed=true" % (token, secrets.token_hex(8))
    if path == "/oauth/access_token":
        if "x_auth_username" in p:
            user = user_by("screen_name", p["x_auth_username"])
            if user is None or user["password"] != p.get("x_auth_password") or p.get("x_auth_mode") != "client_auth":
                raise Reply(401, "Invalid user name or password")
        else:
            request = TOKENS.get(oauth.get("oauth_token"))
            verifier = oauth.get("oauth_verifier", p.get("oauth_verifier"))
            if request is None or "pin" not in request or request["pin"] is None or request["pin"] != verifier:
                raise Reply(401, "Invalid oauth_verifier")
            del TOKENS[oauth["oauth_token"]]
            user = user_by("id", request["user"])
        if not user.get("token"):
            user["token"], user["token_secret"] = "%s-%s" % (user["id"], secrets.token_hex(8)), secrets.token_hex(12)
            TOKENS[user["token"]] = {"secret": user["token_secret"], "user": user["id"]}
        return "oauth_token=%s&oauth_token_secret=%s&user_id=%s&screen_name=%s" % (
            user["token"], user["token_secret"], user["id"], user["screen_name"])
    token = TOKENS.get(oauth.get("oauth_token"))
    if token is None or "pin" in token:
        raise Reply(401, "Not authorized")
    me = user_by("id", token["user"])
    with LOCK:
        STATE.setdefault("rate_remaining", 350)
        STATE["rate_remaining"] = max(0, STATE["rate_remaining"] - 1) or 350
    xml = '<?xml version="1.0" encoding="UTF-8"?>\n'
    if path in ("/1/friends/ids.xml", "/1/followers/ids.xml"):
        who = user_by("screen_name", p.get("screen_name", me["screen_name"]))
        if who is None:
            raise Reply(404, "<error>Not found</error>")
        idx = 1 if "friends" in path else 0
        ids = [f[idx] for f in tw()["follows"] if f[1 - idx] == who["id"]]
        page, nxt, prev = cursor_page(ids, p.get("cursor"))
        return xml + "<id_list><ids>%s</ids><next_cursor>%d</next_cursor><previous_cursor>%d</previous_cursor></id_list>" % (
            "".join("<id>%s</id>" % i for i in page), nxt, prev)
    if path == "/1/users/lookup.xml":
        key = "screen_name" if "screen_name" in p else "id"
        wanted = [w for w in p.get(key if key == "screen_name" else "user_id", "").split(",") if w]
        found = [u for u in (user_by(key, w) for w in wanted) if u]
        if not found:
            raise Reply(404, xml + "<errors><error code=\"34\">No user matches for specified terms</error></errors>")
        return xml + '<users type="array">%s</users>' % "".join(user_xml(u, True) for u in found)
    if path == "/1/lists.xml":
        who = user_by("screen_name", p.get("screen_name", ""))
        lists = [l for l in tw()["lists"] if who and l["owner"] == who["id"]]
        page, nxt, prev = cursor_page(lists, p.get("cursor"))
        return xml + '<lists_list><lists type="array">%s</lists><next_cursor>%d</next_cursor><previous_cursor>%d</previous_cursor></lists_list>' % (
            "".join("<list><id>%s</id><name>%s</name><member_count>%d</member_count></list>" % (
                l["id"], escape(l["name"]), len(l["members"])) for l in page), nxt, prev)
    if path == "/1/lists/members.xml":
        lst = next((l for l in tw()["lists"] if l["id"] == p.get("list_id")), None)
        if lst is None:
            raise Reply(404, "<error>Not found</error>")
        page, nxt, prev = cursor_page(lst["members"], p.get("cursor"))
        return xml + '<users_list><users type="array">%s</users><next_cursor>%d</next_cursor><previous_cursor>%d</previous_cursor></users_list>' % (
            "".join(user_xml(user_by("id", m)) for m in page), nxt, prev)
    if path in ("/1/friendships/create.xml", "/1/friendships/destroy.xml"):
        other = user_by("id", p.get("user_id", ""))
        if other is None:
            raise Reply(404, "<error>Not found</error>")
        change_follow(me, other, "create" in path)
        return xml + user_xml(other)
    if path == "/1/statuses/update.xml":
        return xml + status_xml(post_status(me, p["status"], p.get("lat"), p.get("long")), me)
    if path in ("/1/statuses/friends.xml", "/1/statuses/followers.xml"):
        idx = 1 if "friends" in path else 0
        users = [user_by("id", f[idx]) for f in tw()["follows"] if f[1 - idx] == me["id"]]
        page, nxt, prev = cursor_page(users, p.get("cursor"))
        return xml + '<users_list><users type="array">%s</users><next_cursor>%d</next_cursor><previous_cursor>%d</previous_cursor></users_list>' % (
            "".join(user_xml(u, True) for u in page), nxt, prev)
    raise Reply(404, "<error>Not found</error>")


def change_follow(me, other, create):
    with LOCK:
        if create and not follows(me["id"], other["id"]):
            tw()["follows"].append([me["id"], other["id"]])
        elif not create and follows(me["id"], other["id"]):
            tw()["follows"].remove([me["id"], other["id"]])


def post_status(me, text, lat=None, lon=None):
    with LOCK:
        new_id = str(max([int(s["id"]) for s in tw()["statuses"]] + [9000]) + 1)
        status = {"id": new_id, "user": me["id"], "text": text,
                  "created_at": datetime.datetime.utcnow().replace(microsecond=0).isoformat()}
        if lat is not None:
            status["lat"], status["long"] = lat, lon
        tw()["statuses"].append(status)
        return status


def basic_user(req):
    auth = req.headers.get("Authorization", "")
    if auth.startswith("Basic "):
        name, _, password = base64.b64decode(auth[6:]).decode().partition(":")
        user = user_by("screen_name", name)
        if user and user["password"] == password:
            return user
    raise Reply(401, "Could not authenticate you.", headers={"WWW-Authenticate": 'Basic realm="Twitter API"'})


def twitter_com(req, path, params):
    p = dict(params)
    xml = '<?xml version="1.0" encoding="UTF-8"?>\n'
    if path == "/statuses/user_timeline.xml":
        me = basic_user(req)
        mine = sorted((s for s in tw()["statuses"] if s["user"] == me["id"]), key=lambda s: s["created_at"], reverse=True)
        if int(p.get("since_id", 0)) > 0:
            mine = [s for s in mine if int(s["id"]) > int(p["since_id"])]
        if int(p.get("count", 0)) > 0:
            mine = mine[:int(p["count"])]
        return xml + '<statuses type="array">%s</statuses>' % "".join(status_xml(s, me) for s in mine)
    if path in ("/statuses/followers.xml", "/statuses/friends.xml"):
        me = basic_user(req)
        idx = 1 if "friends" in path else 0
        users = [user_by("id", f[idx]) for f in tw()["follows"] if f[1 - idx] == me["id"]]
        size, page = tw()["page_size"], int(p.get("page", 1))
        return xml + '<users type="array">%s</users>' % "".join(
            user_xml(u, True) for u in users[(page - 1) * size:page * size])
    for action in ("create", "destroy"):
        prefix = "/friendships/%s/" % action
        if path.startswith(prefix) and path.endswith(".xml"):
            me = basic_user(req)
            other = user_by("screen_name", path[len(prefix):-4])
            if other is None:
                raise Reply(404, "<error>Not found</error>")
            change_follow(me, other, action == "create")
            return xml + user_xml(other)
    return page_for(req.url)


# ---------------------------------------------------------------- weather
def place_for(params):
    p = dict(params)
    if STATE["down"].get("forecast"):
        raise Reply(503, "Service Unavailable")
    lat, lon = float(p.get("lat", 0)), float(p.get("lon", 0))
    for place in STATE["places"]:
        if abs(place["lat"] - lat) < 0.01 and abs(place["lon"] - lon) < 0.01:
            return place, p
    raise Reply(200, "<?xml version='1.0'?><error><h3>Point with latitude %s longitude %s is not in the grid</h3></error>" % (lat, lon), "text/xml")


def icon_url(name):
    return "http://www.weather.gov/images/wtf/medium/%s.png" % name


def values(items, attrs=""):
    return "".join("<value%s>%s</value>" % (attrs, v) for v in items)


def periods(start, count, hours, first_name=None):
    day = datetime.datetime.strptime(start, "%Y-%m-%d") if start else datetime.datetime.now()
    name = ' period-name="%s"' % first_name if first_name else ""
    return "".join("<start-valid-time%s>%s</start-valid-time>" % (name if i == 0 else "", (
        day + datetime.timedelta(hours=hours * i)).strftime("%Y-%m-%dT%H:00:00-05:00")) for i in range(count))


def dwml(body):
    return '<?xml version="1.0"?>\n<dwml version="1.0"><head><product>NDFD</product></head><data>%s</data></dwml>' % body


def weather_doc(place, p, twelve_hourly):
    days = int(p.get("numDays", 7))
    start = p.get("startDate")
    tonight = twelve_hourly and datetime.datetime.now().hour >= 18
    n = days * 2 if twelve_hourly else days
    first = 1 if tonight else 0
    pops = place["pop"][first:first + 2 * days]
    per_day = [place[k][::2][:days] for k in ("weather", "icons")] if not twelve_hourly else \
        [place[k][first:first + n] for k in ("weather", "icons")]
    layout = "<time-layout><layout-key>k-p12h</layout-key>%s</time-layout>" % periods(
        start, n, 12 if twelve_hourly else 24, "Tonight" if tonight else "Today")
    hazards = "".join('<hazard hazardCode="x" phenomena="%s" significance="%s" hazardType="long duration"><hazardTextURL>%s</hazardTextURL></hazard>' % (
        escape(h["phenomena"]), escape(h["significance"]), escape(h["url"])) for h in place["hazards"])
    maxima = place["max"][:days - 1] if tonight else place["max"][:days]
    return dwml(layout + (
        '<parameters applicable-location="point1">'
        '<temperature type="maximum" units="Fahrenheit"><name>Daily Maximum Temperature</name>%s</temperature>'
        '<temperature type="minimum" units="Fahrenheit"><name>Daily Minimum Temperature</name>%s</temperature>'
        '<probability-of-precipitation type="12 hour" units="percent"><name>12 Hourly Probability of Precipitation</name>%s</probability-of-precipitation>'
        '<weather><name>Weather Type, Coverage, and Intensity</name>%s</weather>'
        '<conditions-icon type="forecast-NWS"><name>Conditions Icons</name>%s</conditions-icon>'
        '<hazards><name>Watches, Warnings, and Advisories</name><hazard-conditions>%s</hazard-conditions></hazards>'
        '</parameters>') % (values(maxima), values(place["min"][:days]), values(pops),
                            "".join('<weather-conditions weather-summary="%s"/>' % escape(w) for w in per_day[0]),
                            "".join("<icon-link>%s</icon-link>" % icon_url(i) for i in per_day[1]), hazards))


def time_series_doc(place, p):
    c = place["current"]
    layout = "<time-layout><layout-key>k-p1h</layout-key>%s</time-layout>" % periods(None, 2, 1)
    return dwml(layout + (
        '<parameters applicable-location="point1">'
        '<temperature type="hourly" units="Fahrenheit"><name>Temperature</name><value>%d</value><value>%d</value></temperature>'
        '<probability-of-precipitation type="12 hour" units="percent"><name>12 Hourly Probability of Precipitation</name><value>%d</value></probability-of-precipitation>'
        '<wind-speed type="sustained" units="knots"><name>Wind Speed</name><value>%d</value></wind-speed>'
        '<direction type="wind" units="degrees true"><name>Wind Direction</name><value>%d</value></direction>'
        '<weather><name>Weather Type, Coverage, and Intensity</name><weather-conditions weather-summary="%s"/></weather>'
        '<conditions-icon type="forecast-NWS"><name>Conditions Icons</name><icon-link>%s</icon-link></conditions-icon>'
        '</parameters>') % (c["temp"], c["temp"] + 1, c["pop"], c["wspd"], c["wdir"], escape(c["summary"]), icon_url(c["icon"])))


def png(name, width=55, height=58):
    """A real PNG whose colour is computed from the icon name."""
    digest = hashlib.md5(name.encode()).digest()
    row = b"\0" + bytes(digest[:3]) * width
    raw = row * height

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


def weather_gov(req, path, params):
    if path.startswith("/images/"):
        raise Reply(200, png(path.rsplit("/", 1)[-1]), "image/png")
    if path.endswith("browser_interface/ndfdXMLclient.php") and "listZipCodeList" in dict(params):
        zips = dict(params)["listZipCodeList"].split()
        found = [pl for z in zips for pl in STATE["places"] if pl["zip"] == z]
        return '<?xml version="1.0"?>\n<dwml version="1.0"><latLonList>%s</latLonList></dwml>' % " ".join(
            "%s,%s" % (pl["lat"], pl["lon"]) for pl in found)
    if path.endswith("SOAP_server/ndfdXMLserver.php"):
        return "NDFD XML SOAP server at %s" % req.url
    if path.endswith("ndfdSOAPclientByDay.php"):
        return weather_doc(*place_for(params), twelve_hourly=False)
    if path.endswith("ndfdBrowserClientByDay.php"):
        return weather_doc(*place_for(params), twelve_hourly=True)
    if path.endswith("ndfdXMLclient.php"):
        return time_series_doc(*place_for(params))
    return page_for(req.url)


# ---------------------------------------------------------------- others
def klout(req, path, params):
    p = dict(params)
    score = STATE["klout"].get(p.get("twitter_id", ""))
    if path != "/1/klout.xml" or score is None:
        raise Reply(404, "<error>Not found</error>")
    return '<?xml version="1.0"?><users><user><twitter_id>%s</twitter_id><kscore>%s</kscore></user></users>' % (p["twitter_id"], score)


def renterix(req, path, params):
    if path == "/upgrade.asp":
        p = dict(params)
        latest = STATE["products"].get(p.get("product", ""))
        asked = tuple(int(x) for x in p.get("version", "0.0").split("."))
        if latest and tuple(int(x) for x in latest.split(".")) > asked:
            return "available http://www.renterix.example/download/?product=%s&version=%s" % (quote(p["product"]), latest)
        return "current"
    return page_for(req.url)


def page_for(url):
    return "<html><head><title>%s</title></head><body><h1>%s</h1><p>Stand-in page for %s</p></body></html>" % (
        escape(url), escape(urlsplit(url).hostname or ""), escape(url))


def authorize_page(params):
    token = TOKENS.get(dict(params).get("oauth_token", ""))
    if token is None or "pin" not in token:
        raise Reply(401, "<html><body>Invalid request token</body></html>", "text/html")
    user = user_by("screen_name", tw()["signin_user"])
    token["user"], token["pin"] = user["id"], "%07d" % secrets.randbelow(10 ** 7)
    return ("<html><head><title>Twitter / Authorize an application</title></head><body>"
            "<p>You've granted access to %s as @%s.</p><p>Next, return to the application and enter this PIN:</p>"
            "<code id=\"oauth_pin\">%s</code></body></html>") % ("the application", user["screen_name"], token["pin"])


def control(req, path):
    if path == "/_control/state":
        if req.command == "POST":
            with LOCK:
                STATE.update(json.loads(req.body or b"{}"))
                load_tokens_from_state()
        return json.dumps(STATE, indent=1), "application/json"
    if path == "/_control/reset" and req.command == "POST":
        with LOCK:
            load_state(req.server.data_file)
        return "reset", "text/plain"
    raise Reply(404, "no such control")


def load_tokens_from_state():
    for u in STATE["twitter"]["users"]:
        if u.get("token"):
            TOKENS[u["token"]] = {"secret": u["token_secret"], "user": u["id"]}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tls_host = None

    def log_message(self, fmt, *args):
        if os.environ.get("STANDIN_VERBOSE"):
            super().log_message(fmt, *args)

    def do_CONNECT(self):
        host = self.path.split(":")[0]
        self.send_response(200, "Connection Established")
        self.end_headers()
        try:
            tls = context_for(self.server.folder, host).wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError):
            self.close_connection = True
            return
        inner = Handler.__new__(Handler)
        inner.tls_host = host
        try:
            Handler.__init__(inner, tls, self.client_address, self.server)
        except (ssl.SSLError, OSError):
            pass
        self.close_connection = True

    def do_GET(self):
        self.dispatch()

    do_POST = do_PUT = do_DELETE = do_HEAD = do_GET

    def dispatch(self):
        length = int(self.headers.get("Content-Length") or 0)
        self.body = self.rfile.read(length) if length else b""
        if self.path.startswith("http://"):
            self.url = self.path
        else:
            scheme = "https" if self.tls_host else "http"
            self.url = "%s://%s%s" % (scheme, self.tls_host or self.headers.get("Host", "127.0.0.1"), self.path)
        parts = urlsplit(self.url)
        host, path = (parts.hostname or "").lower(), parts.path
        params = parse_qsl(parts.query, keep_blank_values=True)
        if "form-urlencoded" in self.headers.get("Content-Type", ""):
            params += parse_qsl(self.body.decode(), keep_blank_values=True)
        ctype, headers = "text/xml; charset=utf-8", {}
        if host not in ("127.0.0.1", "localhost"):
            time.sleep(float(STATE.get("delay", 0)))      # seconds per request, set by a test
        try:
            with LOCK:
                if STATE["down"].get("all") and host != "127.0.0.1":
                    raise Reply(503, "Service Unavailable")
                if host in ("127.0.0.1", "localhost"):
                    body, ctype = control(self, path)
                elif host == "api.twitter.com":
                    if path == "/oauth/authorize":
                        body, ctype = authorize_page(params), "text/html"
                    else:
                        body = api_twitter(self, path, params)
                        if path.startswith("/oauth/"):
                            ctype = "text/plain"
                    headers = {"X-RateLimit-Limit": "350", "X-RateLimit-Remaining": str(STATE.get("rate_remaining", 350)),
                               "X-RateLimit-Reset": str(int(time.time()) + 3600)}
                elif host == "twitter.com":
                    body = twitter_com(self, path, params)
                elif host == "api.klout.com":
                    body = klout(self, path, params)
                elif host in ("www.weather.gov", "graphical.weather.gov", "weather.gov"):
                    body = weather_gov(self, path, params)
                elif host == "www.renterix.example":
                    body, ctype = renterix(self, path, params), "text/plain"
                else:
                    body, ctype = page_for(self.url), "text/html"
                status = 200
        except Reply as r:
            status, body, headers = r.status, r.body, dict(headers, **r.headers)
            ctype = r.ctype if r.ctype != "text/plain" or not str(body).startswith("<") else "text/xml"
        if isinstance(body, str):
            if body.startswith("<html"):
                ctype = "text/html"
            body = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in headers.items():
            self.send_header(k, v)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=8899)
    ap.add_argument("--data", default=os.path.join(HERE, "data.json"))
    ap.add_argument("--dir", default=os.path.join(HERE, ".run"))
    args = ap.parse_args()
    os.makedirs(args.dir, exist_ok=True)
    load_state(args.data)
    make_ca(args.dir)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.folder, server.data_file = args.dir, args.data
    with open(os.path.join(args.dir, "ready"), "w") as f:
        f.write(str(args.port))
    server.serve_forever()


if __name__ == "__main__":
    main()
