import os, pathlib, shutil, socket, struct, subprocess, sys, tempfile, threading, unittest

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
sys.path.insert(0, os.path.join(ROOT, "stubs"))
import syncserver


def read(folder):
    return {p.name: p.read_bytes() for p in pathlib.Path(folder).iterdir()}


def run(url, company, target, temp):
    subprocess.run(["dotnet", os.path.join(ROOT, "out", "AndroidSync.dll"), url, url, "ORDERS.DBF", company, "N1", "S1", target],
                   env=dict(os.environ, temp=temp), timeout=120, check=True)


class SyncTest(unittest.TestCase):
    def test_download_verify_move_and_record(self):
        d = tempfile.mkdtemp()
        self.addCleanup(shutil.rmtree, d)
        outbox, company, temp, target = (os.path.join(d, n) for n in ("outbox", "company", "temp", "target"))
        for folder in (outbox, company, temp):
            os.mkdir(folder)
        shutil.copy(os.path.join(ROOT, "data", "ORDERS.DBF"), company)
        for name, lines in (("a", 11), ("b", 11), ("c", 10), ("d", 0)):
            with open(os.path.join(outbox, name + ".zip"), "wb") as f:
                f.write(name.encode() * 500)
            if lines:
                with open(os.path.join(outbox, name + ".txt"), "w") as f:
                    f.write("\n".join(name + str(i) for i in range(lines)))
        server = syncserver.make_server(0, outbox)
        threading.Thread(target=server.serve_forever, daemon=True).start()
        url = "http://127.0.0.1:%d/" % server.server_port
        run(url, company, target, temp)
        server.shutdown()
        server.server_close()
        sent = read(outbox)
        moved = read(target)
        self.assertEqual(sorted(moved.values()), [sent["a.zip"], sent["b.zip"]])
        self.assertEqual(list(read(temp).values()), [sent["c.zip"]])
        dbf = read(company)["ORDERS.DBF"]
        count, head, size = struct.unpack("<IHH", dbf[4:12])
        self.assertEqual((count, len(dbf)), (2, head + 2 * size + 1))
        names = []
        for i in range(count):
            record = dbf[head + i * size + 1:head + (i + 1) * size].decode()
            name = moved[record[440:].strip() + ".zip"].decode()[0]
            self.assertEqual([record[k * 40:(k + 1) * 40].strip() for k in range(11)], [name + str(k) for k in range(11)])
            names.append(name)
        self.assertEqual(sorted(names), ["a", "b"])

    def test_unreachable_server_ends_the_run(self):
        d = tempfile.mkdtemp()
        self.addCleanup(shutil.rmtree, d)
        with socket.socket() as s:
            s.bind(("127.0.0.1", 0))
            url = "http://127.0.0.1:%d/" % s.getsockname()[1]
        run(url, d, os.path.join(d, "target"), d)
