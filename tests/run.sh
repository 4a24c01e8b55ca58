#!/usr/bin/env bash
# 构建并测试：启动私有 MariaDB、替身程序与网站，运行测试，再停止网站
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
"$top/db/start.sh"
"$top/stubs/start.sh"
"$top/002_Website/start.sh"
set +e
LANG=zh_CN.UTF-8 DOTNET_CLI_UI_LANGUAGE=en dotnet test "$top/tests/CALMENO.Tests/CALMENO.Tests.csproj"
rc=$?
"$top/002_Website/stop.sh"
exit $rc
