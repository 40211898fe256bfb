#!/bin/bash
# Lays out what the service reads (scripts/layout.sh), then starts the service under
# mono-service. Stop it with scripts/stop-service.sh.
set -e
cd "$(dirname "$0")/.."
BIN=$PWD/syleZa/bin/Debug/net48
bash scripts/layout.sh
cd "$BIN"
MONO_IOMAP=all mono-service -l:/tmp/syleZa.lock -d:"$BIN" syleZa.exe
while [ ! -s /tmp/syleZa.lock ]; do sleep 0.2; done
echo "service started, pid $(cat /tmp/syleZa.lock); log: /usr/share/Hotelmodule/Data/Logs"
