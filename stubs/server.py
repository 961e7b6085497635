#!/usr/bin/env python3
"""Stand-in for the game's web servers (gameserver.example, calririo.example, calririo.com).

Serves the files under ROOT (default stubs/www) at http://127.0.0.1:PORT/<host>/<path> and
answers the account calls POST <host>/imocon4/register.php (login, pass, email) and
POST <host>/imocon4/check.php (login, pass). Accounts are kept in ROOT/accounts.json.
Usage: python3 stubs/server.py [port] [root]
"""
import hashlib, http.server, json, os, sys, threading, urllib.parse

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
ROOT = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), "www"))
ACCOUNTS = os.path.join(ROOT, "accounts.json")
lock = threading.Lock()


def load_accounts():
    if not os.path.exists(ACCOUNTS):
        return {}
    with open(ACCOUNTS, encoding="utf-8") as f:
        return json.load(f)


def pass_hash(login, password):
    return hashlib.sha256((login.lower() + ":" + password).encode("utf-8")).hexdigest()


def register(form):
    login, password = form.get("login", ""), form.get("pass", "")
    if not login or not password:
        return "Accountname und Passwort dürfen nicht leer sein."
    with lock:
        accounts = load_accounts()
        if login.lower() in accounts:
            return "Der Accountname ist schon vergeben."
        accounts[login.lower()] = {"login": login, "pass": pass_hash(login, password), "email": form.get("email", "")}
        with open(ACCOUNTS, "w", encoding="utf-8") as f:
            json.dump(accounts, f, indent=1)
    return "ok"


def check(form):
    login, password = form.get("login", ""), form.get("pass", "")
    with lock:
        account = load_accounts().get(login.lower())
    if account is None or account["pass"] != pass_hash(login, password):
        return "Accountname oder Passwort ist falsch."
    return "ok"


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=ROOT, **kwargs)

    def do_POST(self):
        path = urllib.parse.urlparse(self.path).path
        length = int(self.headers.get("Content-Length") or 0)
        form = {k: v[0] for k, v in urllib.parse.parse_qs(self.rfile.read(length).decode("utf-8"), keep_blank_values=True).items()}
        if path.endswith("/imocon4/register.php"):
            answer = register(form)
        elif path.endswith("/imocon4/check.php"):
            answer = check(form)
        else:
            self.send_error(404)
            return
        body = answer.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("stand-in server on http://127.0.0.1:%d/ serving %s" % (server.server_address[1], ROOT), flush=True)
    server.serve_forever()
