#!/usr/bin/env bash
# Builds everything and runs all tests under Mono; exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Workflow.slnx -nologo -v:q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono "$runner" build/Tests/Tests.dll -noshadow "$@"
