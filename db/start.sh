#!/usr/bin/env bash
# 启动私有 MariaDB（自己的数据目录、端口与 socket），并载入 db/schema.sql
# 端口：DB_PORT（默认 13306）；数据目录：.run/mariadb（不入库）
set -e
here=$(cd "$(dirname "$0")" && pwd)
run="$here/../.run"
port=${DB_PORT:-13306}
datadir="$run/mariadb"
sock="$run/mariadb.sock"
mkdir -p "$run"
client() { mariadb --no-defaults -uroot --socket="$sock" "$@"; }
if ! client -e 'SELECT 1' >/dev/null 2>&1; then
  if [ ! -d "$datadir/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$datadir" --user="$(id -un)" --auth-root-authentication-method=normal >"$run/install.log" 2>&1
  fi
  mariadbd --no-defaults --datadir="$datadir" --port="$port" --socket="$sock" --bind-address=127.0.0.1 \
    --user="$(id -un)" --skip-name-resolve --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --pid-file="$run/mariadb.pid" >"$run/mariadb.log" 2>&1 &
  for i in $(seq 1 60); do client -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 0.5; done
fi
client < "$here/schema.sql"
echo "MariaDB on 127.0.0.1:$port"
