#!/usr/bin/env bash
# Builds the stand-in SDK as 32-bit Windows DLLs into stubs/CMSSDK/bin (needs gcc-mingw-w64-i686).
set -euo pipefail
cd "$(dirname "$0")"
CC=${CC:-i686-w64-mingw32-gcc}
mkdir -p bin
$CC -O2 -s -Wall -Werror -shared -static-libgcc -o bin/StreamServerDll.dll streamserver.c
$CC -O2 -s -Wall -Werror -shared -static-libgcc -Wl,--kill-at -o bin/CMSSDK.dll cmssdk.c bin/StreamServerDll.dll
cp devices.txt bin/
