#!/usr/bin/env bash
# Builds the native stand-ins into this folder with gcc.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o libptyserial.so ptyserial.c -ldl
gcc -shared -fPIC -O2 -o libkernel32.so kernel32.c
gcc -shared -fPIC -O2 -o libuser32.so user32.c
gcc -shared -fPIC -O2 -o libVoicemeeterRemote64.so voicemeeter.c
# Mono's own config sends kernel32.dll to Mono itself; this copy sends it to libkernel32.so.
# Use it with MONO_CONFIG=stubs/native/mono.config.
perl -0pe 's|<dllmap dll="i:kernel32.dll">.*?</dllmap>|<dllmap dll="i:kernel32.dll" target="libkernel32.so"/>|s' /etc/mono/config > mono.config
