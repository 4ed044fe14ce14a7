#!/usr/bin/env bash
# Builds everything, starts the host example on 127.0.0.1:$TEST_PORT (default 18080) and runs all
# tests under Mono; the host is stopped at the end.
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
export PORT=${TEST_PORT:-18080}
export DORTALIX_HOST="http://127.0.0.1:$PORT"
export MONO_IOMAP=all
trap '"$top/host/stop.sh"' EXIT
"$top/host/start.sh" --background
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
  "$top/tests/DortaLix.Tests/bin/Debug/net48/DortaLix.Tests.dll" -parallel none
