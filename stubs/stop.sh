#!/usr/bin/env bash
# Stops the stand-ins that start.sh started.
root=$(cd "$(dirname "$0")/.." && pwd)
[ -f "$root/.run/stubs.pid" ] && kill "$(cat "$root/.run/stubs.pid")" 2>/dev/null
rm -f "$root/.run/stubs.pid"
