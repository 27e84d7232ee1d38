#!/bin/sh
# Builds the kernel32 STAND-IN (see kernel32.c) as libkernel32.so beside this script,
# or in the folder given as $1. Needs gcc.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here}
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/libkernel32.so" "$here/kernel32.c"
