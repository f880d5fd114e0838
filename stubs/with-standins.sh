#!/bin/bash
# Runs a command with the stand-in servers: starts stubs/standin.py on 127.0.0.1, points
# http_proxy/https_proxy at it, puts the browser stand-in (stubs/bin/xdg-open) first on PATH,
# runs the command and stops the stand-in after it.
#   STANDIN_PORT  port of the stand-in (default 8899)
#   STANDIN_DIR   folder for its CA, certificates and browser.log (default: a new temp folder)
#   STANDIN_DATA  data file (default stubs/data.json)
STUBS="$(cd "$(dirname "$0")" && pwd)"
export STANDIN_PORT="${STANDIN_PORT:-8899}"
export STANDIN_DIR="${STANDIN_DIR:-$(mktemp -d)}"
mkdir -p "$STANDIN_DIR" && rm -f "$STANDIN_DIR/ready"
python3 "$STUBS/standin.py" --port "$STANDIN_PORT" --dir "$STANDIN_DIR" --data "${STANDIN_DATA:-$STUBS/data.json}" &
STANDIN_PID=$!
trap 'kill $STANDIN_PID 2>/dev/null' EXIT
for _ in $(seq 1 100); do [ -f "$STANDIN_DIR/ready" ] && break; sleep 0.2; done
[ -f "$STANDIN_DIR/ready" ] || { echo "stand-in did not start" >&2; exit 1; }
export http_proxy="http://127.0.0.1:$STANDIN_PORT" https_proxy="http://127.0.0.1:$STANDIN_PORT"
export HTTP_PROXY="$http_proxy" HTTPS_PROXY="$https_proxy" no_proxy= NO_PROXY=
export STANDIN_URL="http://127.0.0.1:$STANDIN_PORT" PATH="$STUBS/bin:$PATH" MONO_IOMAP=all
"$@"
