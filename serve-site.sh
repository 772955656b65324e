#!/usr/bin/env bash
# Serves a site folder on http://127.0.0.1:PORT/ : nginx in front of Mono's fastcgi-mono-server4
# (Debian's xsp4 aborts on this Mono). Runs until stopped (Ctrl-C or TERM).
# usage: serve-site.sh SITE_DIR PORT
set -eu
site=$(readlink -f "$1"); port=$2; fcgi=$((port + 1)); run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off; pid $run/nginx.pid; error_log $run/error.log; worker_processes 1;
events {}
http {
  access_log off;
  client_body_temp_path $run/body; fastcgi_temp_path $run/fastcgi; proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi; scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:$port;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $site\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi &
mono_pid=$!
nginx -c "$run/nginx.conf" &
nginx_pid=$!
trap 'kill $mono_pid $nginx_pid 2>/dev/null; wait; rm -rf "$run"' EXIT INT TERM
wait
