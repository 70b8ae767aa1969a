#!/usr/bin/env python3
"""Stand-in for the product's cloud stats server: listens on 127.0.0.1 at the given port, prints
each event it receives (path and form fields) and answers 200."""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qsl


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode()
        print(self.path, dict(parse_qsl(body)), flush=True)
        self.send_response(200)
        self.end_headers()

    def log_message(self, *args):
        pass


HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
