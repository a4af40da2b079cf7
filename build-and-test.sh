#!/usr/bin/env bash
# Builds every part into out/ and runs the tests under Xvfb (the windows need a display).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Dalvara.slnx
xvfb-run -a dotnet test tests/Dalvara.Tests.csproj --no-build
