#!/usr/bin/env bash
# Stops the stand-ins that start.sh started, and waits until they have ended.
root=$(cd "$(dirname "$0")/.." && pwd)
pid=$(cat "$root/.run/stubs.pid" 2>/dev/null) && kill "$pid" 2>/dev/null && while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
rm -f "$root/.run/stubs.pid"
