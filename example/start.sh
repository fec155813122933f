#!/bin/sh
# The start: builds, then runs the launcher with its stand-ins: the headset and Steam state files
# (copied into run/ on the first start; edit them there while it runs), the web stand-in, the
# Steam install stand-in in the registry, www.vendor.example in /etc/hosts and MONO_IOMAP=all.
# Console commands are read from standard input (see README.md).
set -e
cd "$(dirname "$0")/.."
root=$(pwd)
dotnet build Launcher.csproj -c Release -nologo -v q >&2
run=${LAUNCHER_RUN:-$root/run}
mkdir -p "$run"
for f in hmd.state steamapi.state prefs.txt; do [ -f "$run/$f" ] || cp "example/$f" "$run/$f"; done
grep -q "www.vendor.example" /etc/hosts 2>/dev/null || echo "127.0.0.1 www.vendor.example" >> /etc/hosts
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Valve\\Steam\", \"InstallPath\", \"$root/stubs/steam\");"
port=${WEB_PORT:-8765}
python3 stubs/web/server.py "$port" 2>>"$run/web.log" &
web=$!
trap 'kill $web 2>/dev/null' EXIT INT TERM
cd example
SHARPHMD_STATE="$run/hmd.state" STEAMAPI_STATE="$run/steamapi.state" UNITY_PLAYERPREFS="$run/prefs.txt" \
UNITY_URL_REWRITE="http://127.0.0.1:$port/" MONO_IOMAP=all mono ../bin/Release/net48/Launcher.exe
