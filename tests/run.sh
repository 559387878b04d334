#!/bin/bash
# Builds everything and runs the tests under Mono, in the tests' output folder (where the stand-in
# links its COM ports) and with a HOME of their own (Mono's registry lives under it).
set -e -o pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj
dotnet build example/Example.csproj
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
shim=$PWD/stubs/bin/libptyshim.so
cd tests/bin/Debug/net48
out=$(mktemp)
status=0
HOME=$(mktemp -d) LD_PRELOAD=$shim MONO_IOMAP=all mono "$runner" Tests.dll -noshadow "$@" | tee "$out" || status=$?
# The runner's totals as one plain line.
awk -F'[:,] *' '/Total:/ {print $2-$4-$6-$8 " passed, " $4+$6 " failed"}' "$out"
exit $status
