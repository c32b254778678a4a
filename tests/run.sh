#!/usr/bin/env bash
# Builds everything, then runs the tests under Mono in Xvfb with a registry of their own.
# Prints the runner's summary and ends with the line "N passed, N failed".
cd "$(dirname "$0")/.." || exit 1
dotnet build RapidSitemaps.slnx -nologo -v quiet -clp:ErrorsOnly || exit 1
runner="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all HOME="$(mktemp -d)"
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noappdomain "$@" | tee "$HOME/output.txt"
status=${PIPESTATUS[0]}
grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" "$HOME/output.txt" | tail -n 1 |
	awk -F'[:,] *' '{ print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed" }'
exit $status
