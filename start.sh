#!/usr/bin/env bash
# Builds the web application, creates the missing databases from db/ and starts it as IIS would:
# mono-fastcgi-server4 serves PantheonApi.SyncApi over FastCGI and nginx forwards http://127.0.0.1:${PORT:-8080} to it.
# `bash start.sh stop` stops both.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD; web=$root/PantheonApi.SyncApi; run=$root/.run; port=${PORT:-8080}
stop() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  rm -f "$run"/*.pid
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null || ! command -v sqlite3 >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx sqlite3 >/dev/null
fi
dotnet build "$web/PantheonApi.SyncApi.csproj" -nologo -v q
mkdir -p "$web/App_Data" "$run"
for schema in db/*.sql; do
  file="$web/App_Data/$(basename "$schema" .sql).db"
  [ -f "$file" ] || sqlite3 "$file" < "$schema"
done
stop
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:9000 /loglevels=Standard > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run; fastcgi_temp_path $run; proxy_temp_path $run; uwsgi_temp_path $run; scgi_temp_path $run;
  server {
    listen 127.0.0.1:$port;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      root $web;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nginx -c "$run/nginx.conf"
echo "Started: open http://127.0.0.1:$port/ (logs in .run/; stop with: bash start.sh stop)"
