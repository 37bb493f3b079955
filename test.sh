#!/usr/bin/env bash
# Builds everything and runs all tests under Mono, with Xvfb for Windows Forms.
# Ends with a line "N passed, N failed" and exits non-zero on any failure.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Welredex.slnx -nologo -v q -clp:ErrorsOnly || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all PATH="$PWD/stubs:$PATH" http_proxy="http://127.0.0.1:${UPDATE_PORT:-18734}"
out=$(mktemp)
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Welredex.Data.Tests.dll -noshadow 2>&1 | tee "$out"
code=${PIPESTATUS[0]}
total=$(sed -n 's/.*Total: \([0-9]*\).*/\1/p' "$out" | tail -1)
failed=$(sed -n 's/.*Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2/p' "$out" | tail -1 | awk '{print $1 + $2}')
skipped=$(sed -n 's/.*Skipped: \([0-9]*\).*/\1/p' "$out" | tail -1)
rm -f "$out"
if [ -z "$total" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$code" -eq 0 ] && [ "$failed" -eq 0 ]
