#!/usr/bin/env bash
# Points Mono at the stand-in Windows library (libusbcwinapi.so, built by make) for user32.dll, kernel32.dll,
# setupapi.dll and winusb.dll: merges dllmap entries into USBC-Copier.exe.config in each folder given.
# The project's own App.config, which Windows reads, stays without them.
set -eu
Library="$(cd "$(dirname "$0")" && pwd)/libusbcwinapi.so"
for Folder in "$@"; do
  Config="$Folder/USBC-Copier.exe.config"
  [ -f "$Config" ] || printf '<?xml version="1.0" encoding="utf-8"?>\n<configuration>\n</configuration>\n' > "$Config"
  sed -i '/<dllmap /d' "$Config"
  Entries=""
  for Dll in user32.dll kernel32.dll setupapi.dll winusb.dll; do
    Entries="$Entries  <dllmap dll=\"i:$Dll\" target=\"$Library\" />\n"
  done
  sed -i "s#</configuration>#$Entries</configuration>#" "$Config"
done
