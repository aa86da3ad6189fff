#!/usr/bin/env bash
# Starts the program the way the hypervisor console does: ./vsc.sh <Command> <object class> <object uuid>
# It points VSC_LAB at the lab (default out/lab, seeded from out/lab-seed when empty), starts the hosts' SSH
# stand-in on it (stopped when the program ends), goes to out/ and passes the seed pool's master URL and session
# ref. Build first (./build.sh).
set -euo pipefail
cd "$(dirname "$0")/out"
export VSC_LAB="${VSC_LAB:-$PWD/lab}"
if [ -z "$(ls -A "$VSC_LAB" 2>/dev/null)" ]; then
  mkdir -p "$VSC_LAB"
  cp -r lab-seed/. "$VSC_LAB"
fi
# The stand-in says "listening" once the hosts' addresses are bound; one started by another vsc.sh keeps them.
exec 3< <(exec /usr/bin/python3 hostssh.py "$VSC_LAB")
ssh=$!
trap 'kill "$ssh" 2>/dev/null' EXIT
read -r -t 30 ready <&3 || echo "The hosts' SSH stand-in did not start (is another vsc.sh running?)" >&2
MONO_IOMAP=all mono VSC.exe "$1" https://127.0.0.11/ OpaqueRef:3913767b-690b-49d1-9d5b-3e178f9def9c "$2" "$3"
