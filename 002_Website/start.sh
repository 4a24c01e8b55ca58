#!/usr/bin/env bash
# 构建网站并在 127.0.0.1 上启动：fastcgi-mono-server4（FastCGI 127.0.0.1:${FCGI_PORT:-19000}）与 nginx（http://127.0.0.1:${SITE_PORT:-18080}/）
set -e
here=$(cd "$(dirname "$0")" && pwd)
root="$here/src/CALMENO.ERP.Portal"
run="$here/../.run"
site=${SITE_PORT:-18080}
fcgi=${FCGI_PORT:-19000}
mkdir -p "$run/nginx" "$root/App_Data" /tmp/calmeno-mail
if ! curl -s -o /dev/null "http://127.0.0.1:$site/Images/LOGO.jpg" 2>/dev/null; then
  dotnet build -v q -nologo "$root/CALMENO.ERP.Portal.csproj" >"$run/site-build.log" 2>&1 || { cat "$run/site-build.log"; exit 1; }
  # 占位安装程序（只带文件版本）
  dotnet build -v q -nologo "$here/../stubs/Installers/Installers.csproj" -o "$run/installers" >>"$run/site-build.log" 2>&1 || { cat "$run/site-build.log"; exit 1; }
  cp "$run/installers/setup.exe" "$root/setup.exe"
  cp "$run/installers/setup.exe" "$root/laikenplugin-setup.exe"
  MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fcgi /loglevels=Standard >"$run/fastcgi.log" 2>&1 &
  echo $! >"$run/fastcgi.pid"
  cat >"$run/nginx/nginx.conf" <<CONF
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body;
  fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy;
  uwsgi_temp_path $run/nginx/uwsgi;
  scgi_temp_path $run/nginx/scgi;
  server {
    listen 127.0.0.1:$site;
    root $root;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
  nginx -c "$run/nginx/nginx.conf"
  for i in $(seq 1 120); do curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$site/Images/LOGO.jpg" 2>/dev/null | grep -q 200 && break; sleep 0.5; done
fi
echo "site on http://127.0.0.1:$site/"
