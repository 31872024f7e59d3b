"""Serves the stand-ins of stubs/ on this machine's loopback, port 80, each picked by the request's Host header:
launcher-updates.example (updates.py), auth.example (auth.py), amazon.co.jp and www.amazon.co.jp (store.py),
ecs.amazonaws.jp (ecs.py). Settings: UPDATES_DIR (updates.py) and ECS_SECRET_KEY (ecs.py)."""
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

import auth
import ecs
import store
import updates

SERVICES = {"launcher-updates.example": updates.handle, "auth.example": auth.handle,
            "amazon.co.jp": store.handle, "www.amazon.co.jp": store.handle, "ecs.amazonaws.jp": ecs.handle}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, method):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        service = SERVICES.get((self.headers.get("Host") or "").split(":")[0])
        status, content_type, data = service(method, self.path, body) if service else (404, "text/plain", b"")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.answer("GET")

    def do_POST(self):
        self.answer("POST")


ThreadingHTTPServer(("127.0.0.1", 80), Handler).serve_forever()
