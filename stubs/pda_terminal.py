#!/usr/bin/env python3
"""Stand-in for the handheld terminal (PDA), a device that can't be had here.

Connects to a MART_PDA_SERVER port, sends each typed line the way the terminal
frames it and prints every reply. Text goes both ways as UTF-16LE, as the
server's sendData writes it. A line beginning with [UPLOAD] or [DOWNLOAD] has
the rest wrapped in the frame markers: "[UPLOAD][START]" goes out as
"[UPLOAD]º[START]№". A line that already holds a marker goes out as typed.

    python3 stubs/pda_terminal.py [host] port
"""
import socket
import sys
import threading

START, END = "º", "№"


def frame(line):
    if START in line or END in line:
        return line
    for tag in ("[UPLOAD]", "[DOWNLOAD]"):
        if line.startswith(tag):
            return tag + START + line[len(tag):] + END
    return line


def print_replies(sock):
    while True:
        data = sock.recv(65536)
        if not data:
            print("-- connection closed", flush=True)
            return
        print(data.decode("utf-16-le", "replace"), flush=True)


def main():
    args = sys.argv[1:]
    host, port = (args[0], int(args[1])) if len(args) > 1 else ("127.0.0.1", int(args[0]))
    sock = socket.create_connection((host, port))
    threading.Thread(target=print_replies, args=(sock,), daemon=True).start()
    for line in sys.stdin:
        line = line.rstrip("\r\n")
        if line:
            sock.sendall(frame(line).encode("utf-16-le"))
    sock.close()


if __name__ == "__main__":
    main()
