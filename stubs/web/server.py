#!/usr/bin/env python3
"""Stand-in for the web servers that the launcher calls (the vendor site, the Steam store and
reviews APIs, the image CDN): serves data/<host>/<path>. The engine stand-in's UNITY_URL_REWRITE
setting turns https://host/path into http://127.0.0.1:PORT/host/path. appdetails answers from
<host>/appdetails/<appids>.json and GetAppReviews from <host>/reviews/<appid>.json.
Usage: server.py PORT [DATA_FOLDER]"""
import http.server
import json
import os
import sys
import urllib.parse

ROOT = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "data"))


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        host, _, path = url.path.lstrip("/").partition("/")
        try:
            if path.endswith("api/appdetails"):
                path = "appdetails/%d.json" % int(query["appids"][0])
            elif "GetAppReviews" in path:
                path = "reviews/%d.json" % int(json.loads(query["input_json"][0])["appid"])
        except (KeyError, ValueError):
            self.send_error(400)
            return
        file = os.path.normpath(os.path.join(ROOT, host, path))
        if not file.startswith(ROOT + os.sep) or not os.path.isfile(file):
            self.send_error(404)
            return
        with open(file, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "image/png" if file.endswith(".png") else "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stderr.write("[web] " + fmt % args + "\n")


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
