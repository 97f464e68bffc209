#!/bin/bash
# Builds everything, starts PostgreSQL and the site on a fresh database, runs the tests
# and prints "N passed, N failed"; exits non-zero on any failure.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
bash "$ROOT/scripts/start.sh" --fresh || exit 1
dotnet build "$ROOT/tests/Tests.csproj" -nologo -v q || exit 1
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
    "$ROOT/tests/bin/Debug/net48/Tests.dll" "$@" | tee /tmp/pripo/tests.log
total=$(grep -o 'Total: [0-9]*' /tmp/pripo/tests.log | tail -1 | grep -o '[0-9]*')
errors=$(grep -o 'Errors: [0-9]*' /tmp/pripo/tests.log | tail -1 | grep -o '[0-9]*')
failed=$(grep -o 'Failed: [0-9]*' /tmp/pripo/tests.log | tail -1 | grep -o '[0-9]*')
skipped=$(grep -o 'Skipped: [0-9]*' /tmp/pripo/tests.log | tail -1 | grep -o '[0-9]*')
failed=$(( ${failed:-1} + ${errors:-0} ))
echo "$(( ${total:-0} - failed - ${skipped:-0} + ${errors:-0} )) passed, $failed failed"
[ -n "$total" ] && [ "$failed" = 0 ]
