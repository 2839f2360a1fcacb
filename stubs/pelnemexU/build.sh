#!/bin/sh
# Builds the plain stand-in for pelnemexU.dll: libpelnemexU.so in the folder given as the
# first argument (default: this script's folder). Mono maps [DllImport("pelnemexU.dll")] to it.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here}
mkdir -p "$out"
gcc -shared -fPIC -O2 -std=c99 -D_POSIX_C_SOURCE=200809L -Wall -Wextra -fvisibility=hidden \
    -o "$out/libpelnemexU.so" "$here/pelnemexU.c"
