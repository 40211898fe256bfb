#!/bin/bash
# Lays out the service's data folder (with the web UI's language files) and the phone-system
# stand-in's install, then starts the service under mono-service. Stop it with scripts/stop-service.sh.
set -e
cd "$(dirname "$0")/.."
DATA=/usr/share/Hotelmodule
BIN=$PWD/001_syleZa/bin/Debug/net48
mkdir -p "$DATA/Bin" "$DATA/Data/Logs" "$DATA/Data/WakeupCalls"
[ -f "$DATA/Bin/3CXHotelConfFile.xml" ] || cp 001_syleZa/3CXHotelConfFile.xml "$DATA/Bin/"
[ -f "$DATA/Data/WakeupCalls/Wakeup_Calls.xml" ] || echo "<WakeUpCalls />" > "$DATA/Data/WakeupCalls/Wakeup_Calls.xml"
bash stubs/TCX/install.sh
bash scripts/layout-webui.sh
cd "$BIN"
MONO_IOMAP=all mono-service -l:/tmp/syleZa.lock -d:"$BIN" syleZa.exe
while [ ! -s /tmp/syleZa.lock ]; do sleep 0.2; done
echo "service started, pid $(cat /tmp/syleZa.lock); log: $DATA/Data/Logs"
