#!/bin/bash
# Starts the Normalize service stand-in (stubs/NormalizeService): run-service.sh API_PORT LDAP_PORT WORKDIR
set -e
HERE=$(cd "$(dirname "$0")/../.." && pwd)
API_PORT=${1:?API_PORT}; LDAP_PORT=${2:?LDAP_PORT}; mkdir -p "${3:?WORKDIR}"; WORKDIR=$(cd "$3" && pwd)
nohup mono "$HERE/stubs/NormalizeService/bin/Debug/net48/NormalizeService.exe" --port 8088 --api-port "$API_PORT" \
  --data "$WORKDIR/service" --ldap "127.0.0.1:$LDAP_PORT" >"$WORKDIR/service.log" 2>&1 </dev/null &
echo $! > "$WORKDIR/service.pid"
for i in $(seq 100); do grep -q "listening" "$WORKDIR/service.log" && break; sleep 0.2; done
grep -q "listening" "$WORKDIR/service.log" || { cat "$WORKDIR/service.log" >&2; exit 1; }
# The directory group "admins" administers the console until rights are given in Security.
API="http://127.0.0.1:$API_PORT/soldera-api/api/ux"
if [ "$(curl -s "$API/role_mapping/all")" = "[]" ]; then
  curl -s -X POST -H "Content-Type: application/json" "$API/role_mapping?domain=&userName=admins" \
    -d '[{"MATCH_NAME":"admins","USER_TYPE":"GROUP","ROLE_ID":"NORMALIZE_ADMIN","IS_AUTH":1}]' >/dev/null
fi
echo "Normalize service stand-in on tcp://127.0.0.1:8088, API on 127.0.0.1:$API_PORT"
