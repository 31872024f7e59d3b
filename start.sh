#!/usr/bin/env bash
# Starts a part as its users do, with the stand-ins of stubs/ up. Needs a display: $DISPLAY (README).
#   bash start.sh launcher   mono AmastockLuncher.exe in the install folder .run/install, laid on the first run with
#                            version 1 and the built Amastock.exe. The update stand-in serves the built Amastock.exe
#                            as version 2: the first run updates and starts the tool, later runs start it directly.
#   bash start.sh tool       mono Amastock.exe in .run/tool.
set -e
cd "$(dirname "$0")"
dotnet build Amastock.slnx -nologo -v q
bash stubs/start.sh
tool=002_CyvoMex/bin/Debug/net48/Amastock.exe
if [ "$1" = launcher ]; then
  mkdir -p .run/updates/2 .run/install
  cp $tool .run/updates/2/tool.dll
  [ -f .run/install/version.txt ] || { echo 1 > .run/install/version.txt; cp $tool .run/install/; }
  cp 001_AmastockLuncher/bin/Debug/net48/AmastockLuncher.exe .run/install/
  cd .run/install && exec mono AmastockLuncher.exe
fi
mkdir -p .run/tool && cp $tool .run/tool/
cd .run/tool && exec mono Amastock.exe
