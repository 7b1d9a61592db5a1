#!/usr/bin/env python3
"""Stand-in for the licence server (the maker's, not to be had): it always refuses. Every request, the
UserInfo JSON that AccoutManager sends, is answered with the same JSON and Remain "0".
Listens on 127.0.0.1 at VELLATEC_PORT (default 1703), where the VellaTec.Client stand-in connects.
    python3 stubs/licence_server.py
"""
import json, os, socketserver


class Refuse(socketserver.BaseRequestHandler):
    def handle(self):
        while True:
            data = self.request.recv(4096)
            if not data:
                return
            try:
                info = json.loads(data.decode("utf-8").strip("[]"))
            except ValueError:
                return
            info["Remain"] = "0"
            self.request.sendall(json.dumps(info).encode("utf-8"))


if __name__ == "__main__":
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    with socketserver.ThreadingTCPServer(("127.0.0.1", int(os.environ.get("VELLATEC_PORT", "1703"))), Refuse) as server:
        server.serve_forever()
