# Stand-in for the game's web servers: the online highscore database (executeQuery.php,
# readQuery.php, called by Methods) and the TCP lobby (addServer.php, refreshServer.php,
# deleteServer.php, servers.php, called by RoomTCP). Those servers can't be had here, so this
# does their work on this machine. The C# code keeps its own addresses: the process that runs
# it gets http_proxy=http://127.0.0.1:PORT (or sets WebRequest.DefaultWebProxy), so requests
# arrive in absolute form and are matched on the file name of their path, whatever the host.
# Anything else, https (CONNECT) and the version server included, is refused with 403.
# Run: python3 stubs/webserver/server.py --port PORT [--db FILE]   (no --db: database in memory)
import argparse
import base64
import json
import re
import sqlite3
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

lock = threading.Lock()
db = None
# Registered hosts per game key: {key: [{"ip", "port", "name", "players", "status", "max"}]}
lobby = {}


def params(query):
    """Query string values, base64-decoded the way the C# code encodes them (not url-escaped)."""
    result = {}
    for part in query.split("&"):
        name, _, value = part.partition("=")
        value = unquote(value).replace(" ", "+")
        result[name] = base64.b64decode(value).decode("utf-8")
    return result


def mysql_literals(sql):
    """The statement as the MySQL server reads it: in a string literal a doubled backslash is one."""
    return re.sub(r"'(?:[^'\\]|''|\\.)*'", lambda m: m.group(0).replace("\\\\", "\\"), sql)


def execute_query(p, ip):
    with lock:
        try:
            db.execute(mysql_literals(p["query"]))
            db.commit()
        except sqlite3.Error as e:
            db.rollback()
            return "fout: " + str(e)
    return "ok"


def read_query(p, ip):
    with lock:
        try:
            cursor = db.execute(mysql_literals(p["query"]))
        except sqlite3.Error as e:
            return "fout: " + str(e)
        names = [c[0] for c in cursor.description or []]
        return json.dumps([dict(zip(names, row)) for row in cursor.fetchall()])


def add_server(p, ip):
    with lock:
        hosts = lobby.setdefault(p["SpelSleutel"], [])
        port = int(p["Poort"])
        hosts[:] = [h for h in hosts if (h["ip"], h["port"], h["name"]) != (ip, port, p["Naam"])]
        hosts.append({"ip": ip, "port": port, "name": p["Naam"], "players": 0, "status": 1, "max": 0})
    return "ok"


def matching(p, ip):
    return [h for hosts in lobby.values() for h in hosts
            if (h["ip"], h["port"], h["name"]) == (ip, int(p["Poort"]), p["Naam"])]


def refresh_server(p, ip):
    with lock:
        found = matching(p, ip)
        for h in found:
            h.update(players=int(p["AantalSpelers"]), status=int(p["Status"]), max=int(p["MaxSpelers"]))
    return "ok" if found else "onbekende server"


def delete_server(p, ip):
    with lock:
        found = matching(p, ip)
        for hosts in lobby.values():
            hosts[:] = [h for h in hosts if h not in found]
    return "ok" if found else "onbekende server"


def servers(p, ip):
    with lock:
        hosts = lobby.get(p["SpelSleutel"], [])
        return "".join("%s|||%d|||%s|||%d|||%d|||%d;" % (h["ip"], h["port"], h["name"], h["players"], h["status"], h["max"])
                       for h in hosts)


pages = {"executeQuery.php": execute_query, "readQuery.php": read_query, "addServer.php": add_server,
         "refreshServer.php": refresh_server, "deleteServer.php": delete_server, "servers.php": servers}


class Handler(BaseHTTPRequestHandler):
    # HTTP/1.0 answers without a length, ended by closing the connection: Mono then frees the
    # connection as soon as the body is read, also where the code never closes the response.
    protocol_version = "HTTP/1.0"

    def answer(self, code, text):
        self.send_response(code)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.end_headers()
        self.wfile.write(text.encode("utf-8"))

    def do_GET(self):
        url = urlsplit(self.path)
        page = pages.get(url.path.rsplit("/", 1)[-1]) if url.scheme in ("", "http") else None
        if page is None:
            return self.answer(403, "geweigerd")
        try:
            p = params(url.query)
            self.answer(200, page(p, self.client_address[0]))
        except (KeyError, ValueError) as e:
            self.answer(400, "foute aanvraag: " + str(e))

    def do_CONNECT(self):
        self.answer(403, "geweigerd")


def main():
    global db
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--db", default=":memory:")
    args = parser.parse_args()
    db = sqlite3.connect(args.db, check_same_thread=False)
    db.execute("CREATE TABLE IF NOT EXISTS Highscore (Spelnaam TEXT, Level TEXT,"
               " Invoerdatum TEXT DEFAULT (strftime('%Y-%m-%dT%H:%M:%S', 'now', 'localtime')),"
               " Score INTEGER, Tijdsduur INTEGER, Spelernaam TEXT)")
    db.commit()
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
