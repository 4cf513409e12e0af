#!/usr/bin/env bash
# Starts the stand-in school server on 127.0.0.1:5080 and the stand-in phone against it.
set -e
cd "$(dirname "$0")"
dotnet build NorvoTro.sln
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5080 &
server=$!
trap 'kill $server' EXIT
TORSAVEX_SERVER=http://127.0.0.1:5080/ dotnet run --no-build --project stubs/Phone
