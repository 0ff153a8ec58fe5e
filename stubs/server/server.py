# Stand-in for the game's server: pairs clients two by two and relays each line between them;
# a pair hears "server|0|4|N" (N: 1 for the first to arrive, 2 for the second), and "server|0|5|" when the other leaves.
# Usage: python3 server.py [PORT]
import socket, sys, threading

lock = threading.Lock()
waiting = []
peers = {}


def send(conn, line):
    try:
        conn.sendall((line + "\n").encode())
    except OSError:
        pass


def serve(conn):
    with lock:
        if waiting:
            first = waiting.pop()
            peers[first], peers[conn] = conn, first
            send(first, "server|0|4|1")
            send(conn, "server|0|4|2")
        else:
            waiting.append(conn)
    try:
        for line in conn.makefile("r", encoding="utf-8"):
            with lock:
                other = peers.get(conn)
            if other:
                send(other, line.rstrip("\n"))
    except OSError:
        pass
    with lock:
        if conn in waiting:
            waiting.remove(conn)
        other = peers.pop(conn, None)
        if other:
            peers.pop(other, None)
            send(other, "server|0|5|")
    conn.close()


server = socket.create_server(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8072))
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
