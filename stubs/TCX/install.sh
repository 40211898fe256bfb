#!/bin/bash
# Lays out the phone-system stand-in's install: the registry value AppPath (Mono keeps it in
# files), Bin/3CXPhoneSystem.ini, the data file Data/PhoneSystem.xml (kept when present) and the
# call-history database in a local PostgreSQL, which it starts.
set -e
APP_PATH=${PHONESYSTEM_PATH:-/var/lib/3CXPhoneSystem/}
HERE=$(cd "$(dirname "$0")" && pwd)

mkdir -p "$APP_PATH/Bin" "$APP_PATH/Data"
[ -f "$APP_PATH/Data/PhoneSystem.xml" ] || cp "$HERE/PhoneSystem.xml" "$APP_PATH/Data/PhoneSystem.xml"
cat > "$APP_PATH/Bin/3CXPhoneSystem.ini" <<INI
[General]
PBXUser=hotel
PBXPass=hotel
CMHost=127.0.0.1
CMPort=5482

[ConfService]
ConfPort=5485
confUser=hotel
confPass=hotel
DBHost=127.0.0.1
DBPort=5432
dbUser=phonesystem
dbPassword=phonesystem
DBName=phonesystem
INI
csharp -e "var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Wow6432Node\\3CX\\PhoneSystem\"); k.SetValue(\"AppPath\", \"$APP_PATH\"); k.Close();" >/dev/null

PG_VERSION=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$PG_VERSION main" || pg_createcluster "$PG_VERSION" main
pg_ctlcluster "$PG_VERSION" main start >/dev/null 2>&1 || pg_lsclusters -h | grep -q "online"
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='phonesystem'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"CREATE ROLE phonesystem LOGIN PASSWORD 'phonesystem'\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='phonesystem'\"" | grep -q 1 ||
    su postgres -c "createdb -O phonesystem phonesystem"
PGOPTIONS='--client-min-messages=warning' PGPASSWORD=phonesystem psql -q -h 127.0.0.1 -U phonesystem -d phonesystem -f "$HERE/callhistory3.sql"
