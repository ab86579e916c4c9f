#!/usr/bin/env bash
# Builds every part and runs all tests under Mono with xunit.runner.console.
set -eo pipefail
cd "$(dirname "$0")"
. ./env.sh
# The WinForms tests draw on the Xvfb display of env.sh.
pgrep -x Xvfb >/dev/null || { Xvfb "$DISPLAY" -screen 0 1280x1024x24 >/dev/null 2>&1 & sleep 1; }
dotnet build Security.sln -nologo -v q
dotnet build tests/Security.Tests.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
set +e
mono "$runner" out/Tests/Security.Tests.dll -parallel none -noshadow "$@" | tee out/Tests/results.txt
rc=${PIPESTATUS[0]}
set -e
# The plain closing line: "N passed, N failed".
awk -F'[:,]' '/^=== TEST EXECUTION SUMMARY ===/{s=1} s&&/Total:/{t+=$2; e+=$4; f+=$6; k+=$8} END{printf "%d passed, %d failed, %d skipped\n", t-f-e-k, f+e, k}' out/Tests/results.txt
exit $rc
