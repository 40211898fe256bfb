#!/bin/bash
# Lays out what the web UI reads (scripts/layout.sh), then starts the web UI host example, which
# reads typed commands on standard input (see examples/WebUIHost/Program.cs). Build first
# (dotnet build Hotel.sln).
set -e
cd "$(dirname "$0")/.."
bash scripts/layout.sh
cd examples/WebUIHost/bin/Debug/net48
MONO_IOMAP=all exec mono WebUIHost.exe
