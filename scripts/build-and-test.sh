#!/bin/bash
# Installs what is missing (Mono, PostgreSQL, gcc from Debian), lays out the phone-system
# stand-in, restores and builds everything and runs all tests under Mono.
set -e
cd "$(dirname "$0")/.."
if ! command -v mono-service >/dev/null || ! command -v gcc >/dev/null || ! command -v pg_ctlcluster >/dev/null || ! command -v csharp >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete postgresql gcc
fi
bash stubs/TCX/install.sh
dotnet build Hotel.sln
PACKAGES=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
RUNNER=$(find "$PACKAGES/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)
cd tests/bin/Debug/net48
MONO_IOMAP=all mono "$RUNNER" Tests.dll -parallel none -noshadow
