# Stands in for the hypervisor hosts' SSH service: on each host of the lab's pool.json it listens on the host's
# address, port 22, takes the host's login alone and runs the few commands 001's LunUtil sends for the LUN map
# (cat FILE, mkdir -p DIR, echo 'TEXT' > FILE, joined by "; ") on the host's lab folder hosts/<name>/, where an
# absolute path on the host is that path under the folder. The SSH protocol is paramiko's (Debian's
# python3-paramiko). Usage: /usr/bin/python3 hostssh.py [lab folder, default $VSC_LAB or lab beside this file];
# it prints "listening" once every host's address is bound and runs until stopped.
import json
import os
import queue
import shlex
import socket
import sys
import threading

import paramiko


class Host(paramiko.ServerInterface):
    """One connection to a host: its login, and the exec requests of its channels in order."""

    def __init__(self, host):
        self.host = host
        self.requests = queue.Queue()

    def get_allowed_auths(self, username):
        return "password"

    def check_auth_password(self, username, password):
        ok = username == self.host["username"] and password == self.host["password"]
        return paramiko.AUTH_SUCCESSFUL if ok else paramiko.AUTH_FAILED

    def check_channel_request(self, kind, chanid):
        return paramiko.OPEN_SUCCEEDED if kind == "session" else paramiko.OPEN_FAILED_ADMINISTRATIVELY_PROHIBITED

    def check_channel_exec_request(self, channel, command):
        self.requests.put((channel, command.decode()))
        return True


def run(root, line):
    """Runs a command line on a host's folder; returns its exit status (the last command's), output and errors."""
    lexer = shlex.shlex(line, posix=True, punctuation_chars=";>")
    lexer.whitespace_split = True
    words = list(lexer)
    status, out, err = 0, "", ""
    while words:
        end = words.index(";") if ";" in words else len(words)
        status, o, e = command(root, words[:end])
        out, err, words = out + o, err + e, words[end + 1:]
    return status, out, err


def command(root, words):
    path = words[-1]
    local = os.path.join(root, path.lstrip("/"))
    try:
        if words[0] == "cat" and len(words) == 2:
            with open(local) as f:
                return 0, f.read(), ""
        if words[:2] == ["mkdir", "-p"] and len(words) == 3:
            os.makedirs(local, exist_ok=True)
            return 0, "", ""
        if words[0] == "echo" and words[-2:-1] == [">"]:
            with open(local, "w") as f:
                f.write(" ".join(words[1:-2]) + "\n")
            return 0, "", ""
    except OSError as e:
        return 1, "", "%s: %s: %s\n" % (words[0], path, e.strerror)
    return 127, "", "%s: command not found\n" % words[0]


def serve(connection, host, root, key):
    transport = paramiko.Transport(connection)
    transport.add_server_key(key)
    server = Host(host)
    transport.start_server(server=server)
    while transport.is_active():
        try:
            channel, line = server.requests.get(timeout=1)
        except queue.Empty:
            continue
        status, out, err = run(root, line)
        channel.sendall(out.encode())
        channel.sendall_stderr(err.encode())
        channel.send_exit_status(status)
        channel.close()


def listen(listener, host, root, key):
    while True:
        connection, _ = listener.accept()
        threading.Thread(target=serve, args=(connection, host, root, key), daemon=True).start()


def main():
    lab = sys.argv[1] if len(sys.argv) > 1 else os.environ.get("VSC_LAB") or os.path.join(os.path.dirname(os.path.abspath(__file__)), "lab")
    with open(os.path.join(lab, "pool.json")) as f:
        hosts = list(json.load(f)["hosts"].values())
    key = paramiko.RSAKey.generate(2048)
    threads = []
    for host in hosts:
        listener = socket.socket()
        listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        listener.bind((host["address"], 22))
        listener.listen()
        root = os.path.join(lab, "hosts", host["name_label"])
        threads.append(threading.Thread(target=listen, args=(listener, host, root, key), daemon=True))
    for thread in threads:
        thread.start()
    print("listening", flush=True)
    for thread in threads:
        thread.join()


main()
