#!/usr/bin/env bash
# Builds everything (build.sh), starts the meter line stand-in on /dev/ttyUSB90 (or $MBUS_PORT)
# with stubs/mbus-line/meters.txt, then the program on the current DISPLAY with the pty library
# preloaded. The line stops once the program, restarted or not, has ended.
set -eu
cd "$(dirname "$0")"
./build.sh
port="${MBUS_PORT:-/dev/ttyUSB90}"
stubs/mbus-line/line.sh "$port" stubs/mbus-line/meters.txt &
line=$!
trap 'kill $line 2>/dev/null' EXIT
while [ ! -e "$port" ]; do sleep 0.1; done
echo "Meter line on $port"
LD_PRELOAD="$PWD/build/ptyserial.so" mono src/bin/Release/net48/JALLETEC.exe || true
while pgrep -f "net48/JALLETEC.exe" >/dev/null; do sleep 1; done
