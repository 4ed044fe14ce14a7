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
out=$(mktemp)
set +e
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
  "$top/tests/DortaLix.Tests/bin/Debug/net48/DortaLix.Tests.dll" -parallel none | tee "$out"
rc=${PIPESTATUS[0]}
set -e
sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' "$out" |
  while read -r total errors failed skipped; do
    echo "tests: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
  done
rm -f "$out"
exit "$rc"
