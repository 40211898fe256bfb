#!/bin/bash
# Lays out the web UI's language files (HotelLanguages.xml and the strings_hotelApp_*.ini files)
# in the data folder's Data/Language, where Utilities.AvLAnguages and Language read them.
set -e
cd "$(dirname "$0")/.."
DATA=/usr/share/Hotelmodule
mkdir -p "$DATA/Data/Language"
cp 003_telvoTia/Language/* "$DATA/Data/Language/"
