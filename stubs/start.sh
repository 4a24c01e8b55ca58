#!/usr/bin/env bash
# 构建并在后台启动替身程序（127.0.0.1:${STANDINS_PORT:-18090}），已在运行时不重复启动
set -e
here=$(cd "$(dirname "$0")" && pwd)
run="$here/../.run"
port=${STANDINS_PORT:-18090}
mkdir -p "$run"
if ! curl -sf "http://127.0.0.1:$port/" >/dev/null 2>&1; then
  dotnet build -v q -nologo "$here/StandIns/StandIns.csproj" -o "$run/standins" >"$run/standins-build.log" 2>&1 || { cat "$run/standins-build.log"; exit 1; }
  nohup mono "$run/standins/StandIns.exe" "$port" "${DB_PORT:-13306}" >"$run/standins.log" 2>&1 &
  for i in $(seq 1 50); do curl -sf "http://127.0.0.1:$port/" >/dev/null 2>&1 && break; sleep 0.2; done
fi
echo "stand-ins on http://127.0.0.1:$port/"
