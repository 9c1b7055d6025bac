#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb), builds everything, runs the tests under Xvfb and prints
# "N passed, N failed"; fails when a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete xvfb xauth
fi
dotnet build ProfilePlot.sln -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
xvfb-run -a mono "$runner" tests/bin/Debug/ProfilePlotUI.Tests.dll -noshadow -parallel none -xml tests/bin/results.xml || status=$?
passed=$(grep -o 'passed="[0-9]*"' tests/bin/results.xml | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' tests/bin/results.xml | head -1 | grep -o '[0-9]*')
echo "$passed passed, $failed failed"
exit $status
