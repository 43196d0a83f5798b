#!/usr/bin/env bash
# Stops what start.sh started: nginx and fastcgi-mono-server4, by the process ids in run/*.pid
# (or $RUN_DIR/*.pid).
cd "$(dirname "$0")"
RUN=${RUN_DIR:-run}
for f in "$RUN/nginx.pid" "$RUN/fastcgi.pid"; do
  [ -f "$f" ] || continue
  pid=$(cat "$f")
  if [ -n "$pid" ] && kill "$pid" 2>/dev/null; then
    for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    kill -9 "$pid" 2>/dev/null || true
  fi
  rm -f "$f"
done
