#!/usr/bin/env bash
# Installs what is missing, builds everything, runs the tests under Mono and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
ROOT=$(pwd)
stubs/host/install.sh >&2 || exit 1
dotnet build SOLDERA.slnx -nologo -v q -clp:ErrorsOnly >&2 || { echo "0 passed, 1 failed"; exit 1; }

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
