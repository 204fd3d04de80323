#!/usr/bin/env python3
# Stand-in for the Google Calendar API server: GET .../calendars/<id>/events from EVENTS.json, a list of events in the
# API's shape, read on each request. Usage: calendar_server.py EVENTS.json [PORT, default 8091]
import json, sys
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

def at(when):
    return datetime.fromisoformat(when if isinstance(when, str) else when.get("dateTime") or when["date"]).astimezone()

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if not self.headers.get("Authorization", "").startswith("Bearer "):
            return self.answer(401, {"error": {"code": 401, "message": "Login Required"}})
        with open(sys.argv[1], encoding="utf-8") as f:
            items = [e for e in json.load(f) if q.get("showDeleted") == "true" or e.get("status") != "cancelled"]
        items = [e for e in items if at(e["end"]) > at(q.get("timeMin", "0001-01-02")) and at(e["start"]) < at(q.get("timeMax", "9999-12-30"))]
        if q.get("orderBy") == "startTime":
            items.sort(key=lambda e: at(e["start"]))
        self.answer(200, {"kind": "calendar#events", "items": items[:int(q.get("maxResults", 250))]})

    def answer(self, code, body):
        data = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.end_headers()
        self.wfile.write(data)

ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 8091), Handler).serve_forever()
