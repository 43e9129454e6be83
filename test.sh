#!/usr/bin/env bash
# Builds every project and runs the xunit tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Periscope.slnx
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all MONO_WINFORMS_XIM_STYLE=disabled xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/Periscope.Tests/bin/Debug/Periscope.Tests.dll "$@"
