#!/usr/bin/env bash
# Builds the solution into out/; `./build.sh test` then runs the tests with Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build VSC.slnx -nologo -v q -clp:ErrorsOnly
if [ "${1:-}" = "test" ]; then
  packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
  cd out
  # The tests run with a temp HOME: the program fixes its logs and settings folders once per process, which can be
  # before a test points HOME at its own temp folder. The tests' own labs and homes go in it too (TMPDIR); it is
  # removed at the end.
  home=$(mktemp -d)
  trap 'rm -rf "$home"' EXIT
  HOME=$home XDG_CONFIG_HOME=$home/.config XDG_DATA_HOME=$home/.local/share TMPDIR=$home MONO_IOMAP=all \
    mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Tests.dll -noshadow -parallel none "${@:2}"
fi
