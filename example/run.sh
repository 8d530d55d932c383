#!/usr/bin/env bash
# Builds the example and runs it under the 32-bit Mono with example/contacts.txt.
# Usage: example/run.sh number query
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
"$here/../tools/mono32.sh" --version >/dev/null
build=$(dotnet build "$here/LyncExample.csproj" -c Release -nologo -v q) || { echo "$build" >&2; exit 1; }
LYNC_CONTACTS="$here/contacts.txt" exec "$here/../tools/mono32.sh" "$here/bin/Release/net462/LyncExample.exe" "$@"
