#!/usr/bin/env bash
# Builds the solution, assembles the host example into run/site and serves it on 127.0.0.1 with
# nginx in front of fastcgi-mono-server4. PORT (default 8080) sets the port.
# host/start.sh            serves in the foreground until Ctrl-C
# host/start.sh --background  returns once the site answers; host/stop.sh stops it
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
port=${PORT:-8080}
fcgi_port=$((port + 1))
run="$top/run"
site="$run/site"
export MONO_IOMAP=all

"$top/host/stop.sh" >/dev/null 2>&1 || true
dotnet build "$top/DortaLix.slnx" -nologo -v q -clp:ErrorsOnly

rm -rf "$site"
mkdir -p "$site/bin" "$site/App_Data/FEATURES" "$site/_layouts/15/images" "$run/nginx"
src="$top/DortaLix"
cp "$src"/bin/Debug/net48/*.dll "$site/bin/"
cp "$top"/host/web.config "$top"/host/Global.asax "$top"/host/default.aspx "$site/"
cp "$top/host/FormPage.aspx" "$site/App_Data/"
cp -r "$src/Layouts/." "$site/_layouts/15/"
find "$site/_layouts/15" -name '*.cs' -delete
cp "$top/host/application.master" "$site/_layouts/15/"
cp -r "$src/Images/." "$site/_layouts/15/images/"
cp -r "$src/Features/DortaLix" "$site/App_Data/FEATURES/"
find "$site/App_Data/FEATURES" -name '*.cs' -delete

cat > "$run/nginx/nginx.conf" <<CONF
worker_processes 1;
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
    listen 127.0.0.1:$port;
    root $site;
    index default.aspx;
    location / {
      fastcgi_index default.aspx;
      fastcgi_pass 127.0.0.1:$fcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fcgi_port > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx/nginx.conf" -p "$run/nginx"

for _ in $(seq 1 120); do
  if curl -fsS -o /dev/null "http://127.0.0.1:$port/default.aspx" 2>/dev/null; then break; fi
  sleep 1
done
curl -fsS -o /dev/null "http://127.0.0.1:$port/default.aspx" || { echo "the site did not start: see $run/fastcgi.log" >&2; "$top/host/stop.sh"; exit 1; }
echo "Serving http://127.0.0.1:$port/ (log: $site/App_Data/sharepoint.log)"

if [ "${1:-}" != "--background" ]; then
  trap '"$top/host/stop.sh"' INT TERM EXIT
  wait "$(cat "$run/fastcgi.pid")"
fi
