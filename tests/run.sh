#!/bin/bash
# Builds everything and runs the tests under Mono, in the tests' output folder (where the stand-in
# links its COM ports) and with a HOME of their own (Mono's registry lives under it).
set -e
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj
dotnet build example/Example.csproj
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
shim=$PWD/stubs/bin/libptyshim.so
cd tests/bin/Debug/net48
HOME=$(mktemp -d) LD_PRELOAD=$shim MONO_IOMAP=all mono "$runner" Tests.dll -noshadow "$@"
