#!/usr/bin/env bash
# 停止 start.sh 启动的 nginx 与 fastcgi-mono-server4
run="$(cd "$(dirname "$0")" && pwd)/../.run"
[ -f "$run/nginx/nginx.pid" ] && kill "$(cat "$run/nginx/nginx.pid")" 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
true
