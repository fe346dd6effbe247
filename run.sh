#!/usr/bin/env bash
# Builds everything (the native stand-in included), then:
#   ./run.sh test      runs the tests (the default)
#   ./run.sh example   runs the library's example, passing on any further arguments
#   ./run.sh start     starts the reader stand-in on stubs/ReaderStandIn/tags.txt behind a socat
#                      null-modem pair, then the program (under xvfb-run when there is no display)
set -euo pipefail
cd "$(dirname "$0")"

mkdir -p stubs/native/bin
gcc -shared -fPIC -O2 -Wl,-soname,libUser32.so -o stubs/native/bin/libUser32.so stubs/native/User32.c -ldl
dotnet build caltatra.sln -c Release -nologo -v quiet

export LD_PRELOAD="$PWD/stubs/native/bin/libUser32.so"
export MONO_IOMAP=all

case "${1:-test}" in
  test)
    dotnet test tests/caltatra.Tests/caltatra.Tests.csproj -c Release --no-build -nologo
    ;;
  example)
    mono src/caltatra/Environment/Example/bin/Release/net48/caltatra.Environment.Example.exe "${@:2}"
    ;;
  start)
    pair=$(mktemp -d)
    socat pty,raw,echo=0,link="$pair/reader" pty,raw,echo=0,link="$pair/program" &
    socat_pid=$! standin_pid=""
    trap 'kill $socat_pid $standin_pid 2>/dev/null; rm -rf "$pair"' EXIT
    while [ ! -e "$pair/reader" ] || [ ! -e "$pair/program" ]; do sleep 0.1; done
    mono stubs/ReaderStandIn/bin/Release/net48/ReaderStandIn.exe "$pair/reader" stubs/ReaderStandIn/tags.txt &
    standin_pid=$!
    echo "Reader stand-in: type this port into the window: $pair/program"
    program=src/caltatra/DemoSoft_iID_Stick/bin/Release/net48/DemoSoft_iID_Stick.exe
    if [ -n "${DISPLAY:-}" ]; then mono "$program"; else xvfb-run -a mono "$program"; fi
    ;;
  *)
    echo "usage: ./run.sh [test|example|start]" >&2
    exit 2
    ;;
esac
