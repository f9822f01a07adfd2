#!/usr/bin/env python3
"""Stand-in for the update server (updates-api.example and downloads.example), which cannot be
reached here: HTTPS on 127.0.0.1. GET /Prod answers the newest version as plain text, and
GET /PritaNoUpdate<version>.zip a zip of the given folder, built at each request.

Usage: server.py VERSION FOLDER CERT KEY [PORT]   (setup.sh makes the certificate, has Mono
trust it and maps both names to 127.0.0.1)"""
import http.server
import io
import os
import ssl
import sys
import zipfile

version, folder, cert, key = sys.argv[1:5]
port = int(sys.argv[5]) if len(sys.argv) > 5 else 443


def build_zip():
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as archive:
        for root, _, files in os.walk(folder):
            for name in files:
                path = os.path.join(root, name)
                archive.write(path, os.path.relpath(path, folder))
    return data.getvalue()


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path == "/Prod":
            body, kind = version.encode(), "text/plain"
        elif self.path == "/PritaNoUpdate%s.zip" % version:
            body, kind = build_zip(), "application/zip"
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stderr.write("[updates] %s\n" % (fmt % args))


server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
server.socket = context.wrap_socket(server.socket, server_side=True)
sys.stderr.write("[updates] serving %s from %s on port %d\n" % (version, folder, port))
sys.stderr.flush()
server.serve_forever()
