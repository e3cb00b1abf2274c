#!/usr/bin/env bash
# Installs what is missing, builds, and starts the directory (slapd), the Normalize service stand-in
# and the site (nginx + fastcgi-mono-server4) on 127.0.0.1. Stop with: stubs/host/stop.sh .work
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}; LDAP_PORT=${LDAP_PORT:-3890}; API_PORT=${API_PORT:-8099}; WORK=${WORK:-$PWD/.work}
stubs/host/install.sh
dotnet build SOLDERA.slnx -nologo -v q -clp:ErrorsOnly
stubs/host/stop.sh "$WORK"
stubs/ldap/run-slapd.sh "$LDAP_PORT" "$WORK"
stubs/host/run-service.sh "$API_PORT" "$LDAP_PORT" "$WORK"
API_PORT=$API_PORT stubs/host/run-site.sh SOLDERAWebNConsole/src "$PORT" "$WORK"
echo
echo "Console: http://127.0.0.1:$PORT/Login.aspx"
echo "Test user: alice / alice123 (group admins: Normalize administrator); bob / bob123 (no rights yet)"
