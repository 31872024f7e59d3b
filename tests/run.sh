#!/usr/bin/env bash
# Builds everything and runs the tests under a virtual display, with the stand-ins of stubs/ up for the run.
set -e
cd "$(dirname "$0")/.."
dotnet build Amastock.slnx -nologo -v q
bash stubs/start.sh
trap 'bash stubs/stop.sh' EXIT
UPDATES_DIR=$PWD/.run/updates xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Amastock.Tests.dll
