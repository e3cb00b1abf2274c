#!/bin/bash
# Stops what run-site.sh, run-service.sh and run-slapd.sh started in WORKDIR (by their pid files).
WORKDIR=${1:?usage: stop.sh WORKDIR}
for f in nginx.pid mono.pid service.pid slapd.pid; do
  [ -f "$WORKDIR/$f" ] || continue
  pid=$(cat "$WORKDIR/$f"); kill "$pid" 2>/dev/null
  for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  kill -9 "$pid" 2>/dev/null; rm -f "$WORKDIR/$f"
done
rm -f "$WORKDIR/mono.sock"
exit 0
