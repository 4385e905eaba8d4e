#!/usr/bin/env bash
# Stand-in serial line (no device is here): socat makes a virtual serial port whose other end is
# stubs/device.sh, then the command given runs with the port's path in SERIAL_PORT; after it the
# line is stopped and the command's exit status passed on.
# Usage: bash stubs/serial-line.sh COMMAND [ARGS...]
set -u
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
export SERIAL_PORT="$dir/tty"
socat pty,raw,echo=0,link="$SERIAL_PORT" EXEC:"bash $here/device.sh" &
line=$!
for _ in $(seq 50)
do
    [ -e "$SERIAL_PORT" ] && break
    sleep 0.1
done
echo "stand-in device on SERIAL_PORT=$SERIAL_PORT" >&2
"$@"
status=$?
kill "$line" 2>/dev/null
wait "$line" 2>/dev/null
rm -rf "$dir"
exit "$status"
