#!/usr/bin/env bash
# Starts the service on http://127.0.0.1:8080/ (or the base address given) under Mono, on the OWIN
# host stand-in in stubs/Host.
set -eu
cd "$(dirname "$0")"
bash ./install.sh
dotnet build stubs/Host/Host.csproj -c Release -v q -nologo
export MONO_IOMAP=all
exec mono stubs/Host/bin/Release/net48/Seldara.Host.exe "${1:-http://127.0.0.1:8080/}"
