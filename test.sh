#!/usr/bin/env bash
# Installs what is missing (the 32-bit Mono, the NuGet packages), builds everything and runs all
# tests under the 32-bit Mono.
set -euo pipefail
cd "$(dirname "$0")"
command -v dotnet >/dev/null || { echo "test.sh: the .NET SDK (dotnet) is needed" >&2; exit 1; }
tools/mono32.sh --version >/dev/null
dotnet build LyncPlugin.slnx -c Release -nologo -v q
packages=$(dotnet msbuild tests/LyncPlugin.Tests/LyncPlugin.Tests.csproj -getProperty:NuGetPackageRoot)
tools/mono32.sh "${packages%/}/xunit.runner.console/2.9.3/tools/net462/xunit.console.exe" \
    tests/LyncPlugin.Tests/bin/Release/net462/LyncPlugin.Tests.dll -parallel none -noappdomain
