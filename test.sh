#!/usr/bin/env bash
# Builds everything (build.sh), then runs the tests on a fresh Xvfb display with the pty library
# preloaded. The program's saved settings go to a fresh folder, apart from the user's.
set -eu
cd "$(dirname "$0")"
./build.sh
work=$(mktemp -d)
export XDG_CONFIG_HOME="$work" XDG_DATA_HOME="$work"
Xvfb -displayfd 3 -screen 0 1400x900x24 -nolisten tcp -noreset 3>"$work/display" >"$work/xvfb.log" 2>&1 &
xvfb=$!
trap 'kill $xvfb' EXIT
until [ -s "$work/display" ]; do sleep 0.1; done
export DISPLAY=":$(cat "$work/display")"
for _ in $(seq 300); do xdotool getmouselocation >/dev/null 2>&1 && break; sleep 0.1; done
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net481/xunit.console.exe"
LD_PRELOAD="$PWD/build/ptyserial.so" mono "$runner" tests/JALLETEC.Tests/bin/Release/net48/JALLETEC.Tests.dll -noshadow -parallel none "$@"
