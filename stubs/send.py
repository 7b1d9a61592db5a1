#!/usr/bin/env python3
"""Stand-in for the design tool's sender: frames a call as 0xFE, int32 little-endian length, UTF-8 JSON
{"func": F, "param": P} and sends it to Elrilor on this machine (port 1702).
    python3 stubs/send.py LoadDancestep formation.json   # param: the formation JSON read from the file
    python3 stubs/send.py PlayHandler                     # a call without a parameter
    python3 stubs/send.py MainToastShow "Hello"           # other params are sent as given
"""
import json, socket, struct, sys


def frame(func, param):
    payload = json.dumps({"func": func, "param": param}).encode("utf-8")
    return b"\xfe" + struct.pack("<i", len(payload)) + payload


def main():
    if len(sys.argv) < 2:
        sys.exit(__doc__)
    func, param = sys.argv[1], (sys.argv[2] if len(sys.argv) > 2 else "")
    if func == "LoadDancestep":
        with open(param, encoding="utf-8") as f:
            param = f.read()
    with socket.create_connection(("127.0.0.1", 1702)) as s:
        s.sendall(frame(func, param))


if __name__ == "__main__":
    main()
