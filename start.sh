#!/usr/bin/env bash
# Starts the services stand-in and the app on the device stand-in pointed at it.
#   DATA=FOLDER         the services' data folder (default: the sample, stubs/Services/data)
#   DEVICE_HOME=FOLDER  the device's data folder (default: a fresh one, so a first run)
#   PORT=N              the services' port on 127.0.0.1 (default 5080)
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ElneVik.slnx -v q -nologo >/dev/null
port=${PORT:-5080}
log=$(mktemp)
dotnet stubs/Services/bin/Debug/net10.0/Services.dll --urls "http://127.0.0.1:$port" ${DATA:+--data "$DATA"} >"$log" 2>&1 &
services=$!
trap 'kill $services 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
echo "services stand-in on http://127.0.0.1:$port (log: $log)"
SERVICES_BASE_URL="http://127.0.0.1:$port" HOME="${DEVICE_HOME:-$(mktemp -d)}" dotnet stubs/Device/bin/Debug/net10.0/Device.dll
