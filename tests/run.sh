#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono.
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/DradaTra.Tests -c Debug -nologo -v q
out=tests/DradaTra.Tests/bin/Debug/net48
case "$(uname -m)" in aarch64|arm64) arch=linux-arm64 ;; *) arch=linux-x64 ;; esac
export LD_LIBRARY_PATH="$PWD/$out/runtimes/$arch/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# The tests' database and settings go to a fresh folder, not the user's.
export XDG_DATA_HOME="$(mktemp -d)" XDG_CONFIG_HOME="$(mktemp -d)"
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)
cd "$out"
mono "$runner/xunit.console.exe" DradaTra.Tests.dll -parallel none
