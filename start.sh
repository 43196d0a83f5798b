#!/usr/bin/env bash
# Starts the web service on http://127.0.0.1:PORT/TVToolsService1.asmx (PORT: first argument, or $PORT,
# default 8090): builds src/servicecsharp, lays out run/web (TVToolsService1.asmx, Web.config, bin/),
# writes run/data/TVTools/prive/QuaviZoOptions.xml (typeBase 1) and a fresh QuaviZo.sdf from
# src/QuaviZo/sources/BaseSchema.sql when there is none, then starts Debian's fastcgi-mono-server4 behind
# nginx. Ctrl-C, or ./stop.sh, stops what it started (pid files under run/, or $RUN_DIR if set).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
PORT=${1:-${PORT:-8090}}
RUN=$(mkdir -p "${RUN_DIR:-run}" && cd "${RUN_DIR:-run}" && pwd)
DATA=$RUN/data/TVTools
WEB=$RUN/web
export MONO_IOMAP=all

busy() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if [ -f "$RUN/fastcgi.pid" ] || [ -f "$RUN/nginx.pid" ]; then RUN_DIR="$RUN" bash "$ROOT/stop.sh"; fi
if busy "$PORT"; then echo "port $PORT is in use" >&2; exit 1; fi

dotnet build src/servicecsharp/servicecsharp.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/SqlServer/SqlServerStandIn.csproj -nologo -v q -clp:ErrorsOnly
mkdir -p "$WEB/bin" "$DATA/prive" "$RUN/logs" "$RUN/nginx"
cp src/servicecsharp/bin/Debug/net48/*.dll "$WEB/bin/"
cp src/servicecsharp/web/TVToolsService1.asmx "$WEB/"
sed -e "s|@TVTOOLSPATH@|$DATA|" -e "s|@LOGFILE@|$RUN/logs/service|" src/servicecsharp/web/Web.config >"$WEB/Web.config"

if [ ! -f "$DATA/prive/QuaviZoOptions.xml" ]; then
  cat >"$DATA/prive/QuaviZoOptions.xml" <<'EOF'
<?xml version="1.0" encoding="utf-8"?>
<TVTOptions xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
  <typeBase>1</typeBase>
  <sqlName />
  <sqlOptions />
  <sqlPrefix />
</TVTOptions>
EOF
fi
if [ ! -f "$DATA/prive/QuaviZo.sdf" ]; then
  mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe --init "$DATA/prive/QuaviZo.sdf" src/QuaviZo/sources/BaseSchema.sql
fi

FCGI=$((PORT + 1))
while busy "$FCGI"; do FCGI=$((FCGI + 1)); done
fastcgi-mono-server4 --applications=/:"$WEB" --socket=tcp:127.0.0.1:$FCGI \
  --logfile="$RUN/logs/fastcgi.log" >"$RUN/logs/fastcgi.out" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
trap 'RUN_DIR="$RUN" bash "$ROOT/stop.sh"' EXIT
trap 'exit 0' INT TERM

cat >"$RUN/nginx.conf" <<EOF
pid $RUN/nginx.pid;
error_log $RUN/logs/nginx-error.log;
worker_processes 1;
events { worker_connections 64; }
http {
  access_log $RUN/logs/nginx-access.log;
  client_body_temp_path $RUN/nginx/body;
  proxy_temp_path $RUN/nginx/proxy;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $WEB;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
EOF
for i in $(seq 1 100); do busy "$FCGI" && break; sleep 0.2; done
nginx -e "$RUN/logs/nginx-error.log" -c "$RUN/nginx.conf"
echo "Serving http://127.0.0.1:$PORT/TVToolsService1.asmx (port $PORT; default 8090). Ctrl-C or ./stop.sh stops it."
wait "$(cat "$RUN/fastcgi.pid")" || true
