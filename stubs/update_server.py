#!/usr/bin/env python3
"""Stand-in for the plug-in's update-notice server (welredex.example/gh-msg/).

Usage: update_server.py PORT LATEST_VERSION
Answers GET /gh-msg/?version=V&module=M (also as a proxy request with a full URL) with a notice
JSON (title, content, weblink, type) only when V is older than LATEST_VERSION; otherwise 404.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse

LATEST = sys.argv[2]


def version(text):
    return tuple(int(part) for part in text.split("."))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        asked = parse_qs(url.query).get("version", ["0"])[0]
        if not url.path.endswith("/gh-msg/") or version(asked) >= version(LATEST):
            self.send_error(404)
            return
        body = json.dumps({
            "title": "Version %s is out" % LATEST,
            "content": "Version %s of %s replaces %s." % (LATEST, parse_qs(url.query).get("module", ["?"])[0], asked),
            "weblink": "https://welredex.example/download/",
            "type": "release",
        }).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
