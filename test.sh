#!/bin/bash
# Builds all three parts and the tests, starts the S3 stand-in on a fresh folder, and runs the
# tests under Mono. Exits with the test runner's code.
set -e
cd "$(dirname "$0")"
dotnet build Quatetro.Bradevo.slnx
[ -d stubs/s3/node_modules ] || npm ci --prefix stubs/s3
s3data=$(mktemp -d)
node stubs/s3/start.js "$s3data" 7090 > "$s3data.log" 2>&1 &
s3pid=$!
trap 'kill $s3pid; rm -rf "$s3data" "$s3data.log"' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/7090) 2>/dev/null && break; sleep 0.2; done
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all mono "$runner" tests/bin/Debug/Quatetro.Bradevo.Tests.dll -parallel none
