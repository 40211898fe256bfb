#!/bin/bash
# Lays out the data folder (settings, logs, wake-up calls, the web UI's language files) and the
# phone-system stand-in's install, then starts the web UI host example, which reads typed
# commands on standard input (see examples/WebUIHost/Program.cs). Build first (dotnet build Hotel.sln).
set -e
cd "$(dirname "$0")/.."
DATA=/usr/share/Hotelmodule
mkdir -p "$DATA/Bin" "$DATA/Data/Logs" "$DATA/Data/WakeupCalls"
[ -f "$DATA/Bin/3CXHotelConfFile.xml" ] || cp 001_syleZa/3CXHotelConfFile.xml "$DATA/Bin/"
[ -f "$DATA/Data/WakeupCalls/Wakeup_Calls.xml" ] || echo "<WakeUpCalls />" > "$DATA/Data/WakeupCalls/Wakeup_Calls.xml"
bash stubs/TCX/install.sh >/dev/null
bash scripts/layout-webui.sh
mkdir -p /usr/share/3CX/Data/Http/Interface/provisioning   # where the phone book files for the phones are written
cd examples/WebUIHost/bin/Debug/net48
MONO_IOMAP=all exec mono WebUIHost.exe
