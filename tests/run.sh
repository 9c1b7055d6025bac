#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb), builds everything, runs the tests under Xvfb and prints
# "N passed, N failed"; fails when a test fails.
set -uo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete xvfb xauth || exit 1
fi
dotnet build ProfilePlot.sln -nologo -v q || exit 1
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
rm -f tests/bin/results.xml
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/ProfilePlotUI.Tests.dll -noshadow -parallel none -xml tests/bin/results.xml
status=$?
passed=$(grep -o 'passed="[0-9]*"' tests/bin/results.xml 2>/dev/null | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' tests/bin/results.xml 2>/dev/null | head -1 | grep -o '[0-9]*')
echo "${passed:-0} passed, ${failed:-0} failed"
[ -n "$passed" ] || status=1
exit $status
