#!/usr/bin/env bash
# Installs what the build and the tests need when it is missing, then builds the program, its
# tests and the meter line stand-in (stubs/mbus-line) with the pty library into build/.
set -eu
cd "$(dirname "$0")"
need=""
for pair in mono:mono-complete mcs:mono-complete Xvfb:xvfb xauth:xauth socat:socat gcc:gcc xdotool:xdotool; do
    command -v "${pair%%:*}" >/dev/null || need="$need ${pair#*:}"
done
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
dotnet build -nologo -v q -c Release tests/JALLETEC.Tests/JALLETEC.Tests.csproj
mkdir -p build
mcs -nologo -out:build/MeterLine.exe stubs/mbus-line/MeterLine.cs
gcc -shared -fPIC -O2 -o build/ptyserial.so stubs/mbus-line/ptyserial.c -ldl
