#!/bin/bash
# Builds every part and runs all tests under Mono (net48 xunit console runner), with a display from Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Cube.sln -nologo -v q
mkdir -p "$HOME/.config/Cube"
export MONO_IOMAP=all
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# One process a test assembly: the printer ports (UDP 55555, TCP 2000) stay bound until it ends.
rm -f test-results-*.xml
status=0
for dll in tests/*/bin/Debug/*.Tests.dll; do
  xvfb-run -a mono "$RUNNER" "$dll" -parallel none -noshadow -xml "test-results-$(basename "$dll" .dll).xml" || status=1
done
python3 - <<'PY'
import glob, xml.etree.ElementTree as ET
a = [x for f in glob.glob("test-results-*.xml") for x in ET.parse(f).getroot().findall("assembly")]
print("%d passed, %d failed" % (sum(int(x.get("passed")) for x in a), sum(int(x.get("failed")) + int(x.get("errors")) for x in a)))
PY
exit $status
