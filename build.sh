#!/usr/bin/env bash
# Builds every project (net48, run with Mono); `bash build.sh test` also runs every test project.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build OrthoRoom.slnx -c Release -nologo -v:q
if [ "${1:-}" = test ]; then
  runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
  status=0
  for project in tests/*/; do
    name=$(basename "$project")
    xvfb-run -a mono "$runner" "$project/bin/Release/net48/$name.dll" -noappdomain || status=1
  done
  exit $status
fi
