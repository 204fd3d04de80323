#!/usr/bin/env bash
# Stand-in for the update server: serves FOLDER with SchoolApp/Data/version.txt and SchoolApp/archive/refs/heads/Data.zip
# (SchoolApp-Data/, a copy of PLAYER). Usage: update_server.sh VERSION PLAYER FOLDER [PORT, default 8092]
set -e
mkdir -p "$3/SchoolApp/Data" "$3/SchoolApp/archive/refs/heads"
echo "$1" > "$3/SchoolApp/Data/version.txt"
rm -rf "$3/SchoolApp-Data" && cp -r "$2" "$3/SchoolApp-Data" && rm -f "$3/SchoolApp-Data/SchoolApp_Data/config.json"
cd "$3" && python3 -m zipfile -c SchoolApp/archive/refs/heads/Data.zip SchoolApp-Data/ && rm -rf SchoolApp-Data
exec python3 -m http.server "${4:-8092}" --bind 127.0.0.1
