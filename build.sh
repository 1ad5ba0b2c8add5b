#!/usr/bin/env bash
# Builds every project (net48, run with Mono); `bash build.sh test` also runs every test project.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build OrthoRoom.slnx -c Release -nologo -v:q
if [ "${1:-}" = test ]; then
  runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
  status=0 passed=0 failed=0
  if [ -z "${DISPLAY:-}" ]; then # WinForms needs an X server: one Xvfb for the run, which names its display once it takes clients
    Xvfb -displayfd 3 -screen 0 1280x1024x24 -listen tcp 3>/tmp/xvfb-$$.display >/tmp/xvfb-$$.log 2>&1 &
    trap "kill $! 2>/dev/null; rm -f /tmp/xvfb-$$.log /tmp/xvfb-$$.display" EXIT
    for _ in $(seq 100); do [ -s /tmp/xvfb-$$.display ] && break; sleep 0.1; done
    [ -s /tmp/xvfb-$$.display ] || { echo "Xvfb did not start:"; cat /tmp/xvfb-$$.log; }
    export DISPLAY=:$(head -n 1 /tmp/xvfb-$$.display)
  fi
  for project in tests/*/; do
    name=$(basename "$project")
    mono "$runner" "$project/bin/Release/net48/$name.dll" -noappdomain | tee /tmp/xunit-$$.log || status=1
    read -r total errors fails < <(grep -ao 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' /tmp/xunit-$$.log | tr -dc '0-9 \n' | tr -s ' ') || true
    passed=$((passed + ${total:-0} - ${errors:-0} - ${fails:-0})) failed=$((failed + ${errors:-0} + ${fails:-0}))
  done
  rm -f /tmp/xunit-$$.log
  echo "$passed passed, $failed failed"
  exit $status
fi
