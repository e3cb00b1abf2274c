#!/usr/bin/env bash
# Installs what is missing, builds everything, runs the tests under Mono and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
ROOT=$(pwd)
stubs/host/install.sh >&2 || exit 1
dotnet build SOLDERA.slnx -nologo -v q -clp:ErrorsOnly >&2 || { echo "0 passed, 1 failed"; exit 1; }

# The directory, the Normalize service stand-in and the site, on loopback ports, for the HTTP tests.
WORK=$(mktemp -d)
PORT=18080; LDAP_PORT=13890; API_PORT=18099; XVFB_PID=
trap 'tests/servers.sh stop "$WORK" >/dev/null 2>&1; stubs/host/stop.sh "$WORK" >/dev/null 2>&1; [ -n "$XVFB_PID" ] && kill $XVFB_PID' EXIT
{ stubs/ldap/run-slapd.sh $LDAP_PORT "$WORK" && stubs/host/run-service.sh $API_PORT $LDAP_PORT "$WORK" \
  && API_PORT=$API_PORT stubs/host/run-site.sh SOLDERAWebNConsole/src $PORT "$WORK"; } >&2 || echo "could not start the servers" >&2
tests/servers.sh start "$WORK" >&2 || echo "could not start the library's test servers" >&2
# A display (Xvfb, on the first free number from 99) for the Windows Forms DB controls' test.
N=99; while [ -e /tmp/.X$N-lock ] || [ -e /tmp/.X11-unix/X$N ]; do N=$((N+1)); done
Xvfb :$N -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 & XVFB_PID=$!
for i in $(seq 50); do [ -e /tmp/.X11-unix/X$N ] && break; sleep 0.1; done
export DISPLAY=:$N
export SOLDERA_URL="http://127.0.0.1:$PORT/" SOLDERA_SERVICE_DATA="$WORK/service" SOLDERA_LDAP_PORT=$LDAP_PORT

RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
RESULTS=$(mktemp -d)
MONO_IOMAP=all mono "$RUNNER" tests/bin/Debug/net48/SOLDERA.Tests.dll -parallel none -noshadow -xml "$RESULTS/results.xml"
RC=$?
python3 - "$RESULTS/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().findall("assembly")
    print("%d passed, %d failed" % (sum(int(x.get("passed")) for x in a), sum(int(x.get("failed")) + int(x.get("errors", 0)) for x in a)))
except Exception:
    print("0 passed, 1 failed")
PY
exit $RC
