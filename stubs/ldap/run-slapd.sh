#!/bin/bash
# Local test directory standing in for the customer's LDAP server: run-slapd.sh PORT WORKDIR
set -e
PORT=${1:?usage: run-slapd.sh PORT WORKDIR}; WORKDIR=${2:?usage: run-slapd.sh PORT WORKDIR}
HERE=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$WORKDIR/data"; WORKDIR=$(cd "$WORKDIR" && pwd)
sed "s|@WORKDIR@|$WORKDIR|g" "$HERE/slapd.conf" > "$WORKDIR/slapd.conf"
# slapd daemonizes itself and writes $WORKDIR/slapd.pid (pidfile in slapd.conf)
/usr/sbin/slapd -f "$WORKDIR/slapd.conf" -h "ldap://127.0.0.1:$PORT/" 2>"$WORKDIR/slapd.log"
for i in $(seq 50); do
  ldapsearch -x -H "ldap://127.0.0.1:$PORT" -s base -b "" >/dev/null 2>&1 && break
  sleep 0.2
done
ldapadd -x -c -H "ldap://127.0.0.1:$PORT" -D "cn=admin,dc=soldera,dc=local" -w admin \
  -f "$HERE/users.ldif" >"$WORKDIR/ldapadd.log" 2>&1 || grep -q "Already exists" "$WORKDIR/ldapadd.log"
echo "slapd on ldap://127.0.0.1:$PORT pid $(cat "$WORKDIR/slapd.pid")"
