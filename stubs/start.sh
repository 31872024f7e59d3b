#!/usr/bin/env bash
# Starts the stand-ins (server.py) on 127.0.0.1:80 unless they already answer there, and points the hosts the code
# calls at this machine's loopback. Runs as root. The update stand-in serves .run/updates; the API stand-in checks
# signatures with the secret key that AmazonAPI.cs holds.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
hosts="127.0.0.1 launcher-updates.example auth.example amazon.co.jp www.amazon.co.jp ecs.amazonaws.jp"
grep -qxF "$hosts" /etc/hosts || echo "$hosts" >> /etc/hosts
mkdir -p "$root/.run/updates"
if ! (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null; then
  UPDATES_DIR="$root/.run/updates" ECS_SECRET_KEY=YOUR_AWS_SECRET_KEY \
    nohup python3 "$root/stubs/server.py" > "$root/.run/stubs.log" 2>&1 &
  echo $! > "$root/.run/stubs.pid"
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null && exit 0; sleep 0.1; done
  echo "stand-ins did not start: see .run/stubs.log" >&2; exit 1
fi
