#!/bin/bash
# Lays out what the service and the web UI read: the data folder /usr/share/Hotelmodule (settings,
# logs, wake-up calls, the prompts the configuration page copies into Data/MediaFiles, the web UI's
# language files in Data/Language, where Utilities.AvLAnguages and Language read them), the folder
# the phone book files are written to, and the phone-system stand-in's install.
set -e
cd "$(dirname "$0")/.."
DATA=/usr/share/Hotelmodule
mkdir -p "$DATA/Bin" "$DATA/Data/Logs" "$DATA/Data/WakeupCalls" "$DATA/Data/Language" "$DATA/Data/MediaFiles"
[ -f "$DATA/Bin/3CXHotelConfFile.xml" ] || cp syleZa/3CXHotelConfFile.xml "$DATA/Bin/"
[ -f "$DATA/Data/WakeupCalls/Wakeup_Calls.xml" ] || echo "<WakeUpCalls />" > "$DATA/Data/WakeupCalls/Wakeup_Calls.xml"
cp telvoTia/Language/* "$DATA/Data/Language/"
mkdir -p /usr/share/3CX/Data/Http/Interface/provisioning
bash stubs/TCX/install.sh >/dev/null
