#!/bin/bash
# Builds the native stand-in engine, the library, the example and the tests, then runs the tests.
# Installs the Debian packages it needs when they are absent.
set -e
cd "$(dirname "$0")"

missing=""
for p in mono-complete libgdiplus gcc make libsqlite3-dev python3 xvfb xauth; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build src/GeoBase.csproj
dotnet build examples/GeoBase.Example
python3 data/build-sample
# The map control (WinForms) needs an X display: without one the tests run under Xvfb.
if [ -n "$DISPLAY" ]; then
    dotnet test tests/GeoBase.Tests
else
    xvfb-run -a dotnet test tests/GeoBase.Tests
fi
