# Stand-in for the sync server (downloadorder.php and verifydwndorder.php): hands out OUTBOX/*.zip
# in name order, each once, then 000; verifies a package's SHA1 against the .txt beside it.
# Start: python3 stubs/syncserver.py PORT OUTBOX
import glob, hashlib, http.server, os, sys, urllib.parse


def make_server(port, outbox):
    sent = {}

    class Handler(http.server.BaseHTTPRequestHandler):
        def reply(self, body):
            self.send_response(200)
            self.send_header("Content-Length", str(len(body)))
            self.send_header("Connection", "close")
            self.end_headers()
            self.wfile.write(body)

        def do_GET(self):
            left = sorted(set(glob.glob(os.path.join(outbox, "*.zip"))) - set(sent.values()))
            if not left:
                return self.reply(b"000")
            with open(left[0], "rb") as f:
                data = f.read()
            sent[hashlib.sha1(data).hexdigest()] = left[0]
            self.reply(data)

        def do_POST(self):
            form = urllib.parse.parse_qs(self.rfile.read(int(self.headers["Content-Length"])).decode())
            package = sent.get(form.get("SHA1", [""])[0].lower())
            if package and os.path.exists(package[:-4] + ".txt"):
                with open(package[:-4] + ".txt") as f:
                    return self.reply(("ST~C~111~R~" + "~C~".join(f.read().splitlines())).encode())
            self.reply(b"ST~C~444")

    return http.server.HTTPServer(("127.0.0.1", port), Handler)


if __name__ == "__main__":
    make_server(int(sys.argv[1]), sys.argv[2]).serve_forever()
