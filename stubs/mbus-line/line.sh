#!/usr/bin/env bash
# Stand-in for M-Bus meters on a serial line: starts the line.
#   stubs/mbus-line/line.sh PORT METERS_FILE     (for instance /dev/ttyUSB90 stubs/mbus-line/meters.txt)
# Needs build/MeterLine.exe, which ./build.sh makes. Makes PORT a pty link whose other side
# MeterLine.exe answers from METERS_FILE, prints PORT once it exists, and runs until it is
# stopped (SIGTERM or SIGINT stops the line too).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
out="$here/../../build"
port=$1
meters=$(cd "$(dirname "$2")" && pwd)/$(basename "$2")
rm -f "$port"
socat pty,link="$port",raw,echo=0 EXEC:"mono $out/MeterLine.exe $meters" &
line=$!
trap 'kill $line 2>/dev/null; rm -f "$port"' EXIT
trap 'exit 0' TERM INT
for _ in $(seq 100); do [ -e "$port" ] && break; sleep 0.1; done
echo "$port"
wait $line
