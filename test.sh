#!/usr/bin/env bash
# Builds everything (build.sh), then runs the tests under Xvfb with the pty library preloaded.
# The program's saved settings go to a fresh folder, apart from the user's.
set -eu
cd "$(dirname "$0")"
./build.sh
settings=$(mktemp -d)
export XDG_CONFIG_HOME="$settings" XDG_DATA_HOME="$settings"
export LD_PRELOAD="$PWD/build/ptyserial.so"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net481/xunit.console.exe"
xvfb-run -a -s "-screen 0 1400x900x24" mono "$runner" tests/JALLETEC.Tests/bin/Release/net48/JALLETEC.Tests.dll -noshadow -parallel none "$@"
