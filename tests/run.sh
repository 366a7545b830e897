#!/usr/bin/env bash
# Builds everything and runs all tests under Mono; exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Workflow.slnx -nologo -v:q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xml="$(mktemp)"
rc=0
mono "$runner" build/Tests/Tests.dll -noshadow -xml "$xml" "$@" || rc=$?
passed=$(grep -o 'passed="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
rm -f "$xml"
exit "$rc"
