#!/usr/bin/env python3
"""Stand-in for the maker's web servers (update, download, licence and support sites), which can't be
had here. It is an HTTP proxy on 127.0.0.1: the programs reach it through
http_proxy=http://127.0.0.1:PORT, so no URL in the code changes.

    python3 stubs/webserver.py PORT ROOT

GET http://HOST/PATH answers the file ROOT/HOST/PATH (404 when there is none). Licence, contract and
sign-in requests (getContrat.php, md5sum.php, authorizedlogs.php, ws_auth, and any HTTPS tunnel) are
always refused with 403: the licence stays in force.
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

REFUSED = ("getcontrat.php", "md5sum.php", "authorizedlogs.php", "ws_auth")


class Handler(BaseHTTPRequestHandler):
    root = "."

    def answer(self, code, body=b""):
        self.send_response(code)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        path = unquote(url.path)
        if os.path.basename(path).lower() in REFUSED:
            return self.answer(403, b"refused")
        base = os.path.realpath(os.path.join(self.root, host))
        file = os.path.realpath(os.path.join(base, path.lstrip("/")))
        if not file.startswith(base + os.sep) or not os.path.isfile(file):
            return self.answer(404, b"not found")
        with open(file, "rb") as f:
            self.answer(200, f.read())

    do_HEAD = do_GET

    def do_POST(self):
        self.answer(403, b"refused")

    def do_CONNECT(self):
        self.answer(403, b"refused")


if __name__ == "__main__":
    Handler.root = sys.argv[2]
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
