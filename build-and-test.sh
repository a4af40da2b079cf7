#!/usr/bin/env bash
# Builds every part and the stand-ins into out/ and runs the tests under Xvfb (the windows need a display).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
gcc -shared -fPIC -O2 -Wall -o out/libdalvara-driver.so stubs/kernel32/kernel32.c
dotnet build Dalvara.slnx
xvfb-run -a dotnet test tests/Dalvara.Tests.csproj --no-build
