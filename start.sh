#!/usr/bin/env bash
# Starts the service on http://127.0.0.1:8080/ (or the base address given) under Mono, on the OWIN
# host stand-in in stubs/Host, after the SQL Server stand-in (port 14330, as the host's App.config
# says) loaded with database/ and the tests' seed data in tests/seed/, and the mail server stand-in.
set -eu
cd "$(dirname "$0")"
bash ./install.sh
dotnet build stubs/Host/Host.csproj -c Release -v q -nologo
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -v q -nologo
dotnet build stubs/Smtp/Smtp.csproj -c Release -v q -nologo
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 14330 database/*.sql tests/seed/*.sql &
SQL_PID=$!
# The mail server stand-in on 127.0.0.1:2525 (App.config's SmtpPort); the mails it gets land in $SELDARA_MAIL.
mkdir -p "${SELDARA_MAIL:=/tmp/seldara-mail}"
dotnet stubs/Smtp/bin/Release/net10.0/Smtp.dll 2525 "$SELDARA_MAIL" &
SMTP_PID=$!
trap 'kill $SQL_PID $SMTP_PID' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do sleep 0.5; done
until (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; do sleep 0.5; done
export MONO_IOMAP=all
mono stubs/Host/bin/Release/net48/Seldara.Host.exe "${1:-http://127.0.0.1:8080/}"
