#!/usr/bin/env bash
# Starts the service here the way its users run it, with every stand-in: the box (stubs/box) on a
# pseudo-terminal linked as COM7, OBS Studio (stubs/obs) on ports 4444 and 4455, VoiceMeeter
# (stubs/native), an in-memory Windows audio system (stubs/CSCore) with a "player" program that
# is the foreground window, and the WMI stand-in (stubs/Management) listing the box.
#
# Type a line: "box knob K V", "box down B", "box up" or "box unplug" goes to the box; any other
# line is a UI message for the service. The service's UI messages come out on stdout, what the
# stand-ins do on stderr. End with Ctrl-D. Run as root (Mono's registry is written), after
# `dotnet build PritaNo.slnx`. Folder: PRITANO_RUN (default /tmp/pritano-run), whose config/
# is the app data folder; the first run copies stubs/config.example.json there.
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
run="${PRITANO_RUN:-/tmp/pritano-run}"
mkdir -p "$run/devices" "$run/config/PritaNo/Plugins" "$run/voicemeeter"
cd "$run"

[ -f "$stubs/native/libptyserial.so" ] || bash "$stubs/native/build.sh"
[ -d "$stubs/obs/node_modules" ] || (cd "$stubs/obs" && npm ci --silent)
[ -f config/PritaNo/config.json ] || cp "$stubs/config.example.json" config/PritaNo/config.json

# VoiceMeeter is found through the registry key its installer writes.
ln -sf "$stubs/native/libVoicemeeterRemote64.so" voicemeeter/VoicemeeterRemote64.dll
key="/etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/vb:voicemeeter {17359a74-1236-5467}"
mkdir -p "$key"
printf '<values>\n<value name="UninstallString"\ntype="string">%s</value>\n</values>\n' "$run/voicemeeter/voicemeeteruninstall.exe" > "$key/values.xml"

# A program playing audio, in the foreground; LaunchProgram starts launched.sh.
cp /bin/sleep player
./player infinity &
player=$!
printf '#!/bin/sh\necho "[program] launched.sh ran" >&2\n' > launched.sh
chmod +x launched.sh
cat > audio.json <<JSON
{"devices": [
  {"id": "out1", "name": "Speakers", "flow": "Render", "volume": 0.5, "defaults": ["Console", "Multimedia", "Communications"]},
  {"id": "out2", "name": "Headphones", "flow": "Render", "volume": 0.5},
  {"id": "in1", "name": "Microphone", "flow": "Capture", "volume": 0.8, "defaults": ["Console", "Multimedia", "Communications"]}],
 "sessions": [{"device": "out1", "processId": $player, "displayName": "Music Player", "volume": 1.0}]}
JSON

rm -f box.in service.in
mkfifo box.in service.in
pids=("$player")
cleanup() {
  trap '' PIPE
  echo unplug >&3 2> /dev/null || true
  sleep 0.5
  kill "${pids[@]}" 2> /dev/null || true
}
trap cleanup EXIT

node "$stubs/obs/obs.js" 4444 4455 &
pids+=($!)
PRITANO_DEVICES="$run/devices" python3 "$stubs/box/box.py" COM7 BOX-1 < box.in &
pids+=($!)
exec 3> box.in
MONO_IOMAP=all XDG_CONFIG_HOME="$run/config" PRITANO_DEVICES="$run/devices" PRITANO_AUDIO="$run/audio.json" \
  PRITANO_FOREGROUND_PID="$player" LD_PRELOAD="$stubs/native/libptyserial.so" LD_LIBRARY_PATH="$stubs/native" MONO_CONFIG="$stubs/native/mono.config" \
  mono "$stubs/../PritaNoService/bin/Debug/net48/PritaNoService.exe" < service.in &
pids+=($!)
exec 4> service.in

while IFS= read -r line; do
  case "$line" in
    box\ *) echo "${line#box }" >&3 ;;
    *) echo "$line" >&4 ;;
  esac
done
