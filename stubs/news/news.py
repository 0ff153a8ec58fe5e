# Stand-in for the game's news server: answers news.php with "OK\n" and the "text|url" of the asked type from news.txt.
# Reached as an HTTP proxy: http_proxy=http://127.0.0.1:PORT. Usage: python3 news.py [PORT]
import http.server, os, sys, urllib.parse

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "news.txt")


class News(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        kind = urllib.parse.parse_qs(url.query).get("type", [""])[0]
        news = dict(line.rstrip("\n").split(" ", 1) for line in open(DATA) if " " in line)
        found = url.path.endswith("/news.php") and kind in news
        body = ("OK\n" + news[kind] if found else "NO NEWS").encode()
        self.send_response(200 if found else 404)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8071), News).serve_forever()
