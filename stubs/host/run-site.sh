#!/bin/bash
# Runs the WebForms site under Mono: nginx on 127.0.0.1:PORT -> fastcgi-mono-server4 (unix socket in WORKDIR).
# Usage: run-site.sh WEBROOT PORT WORKDIR [EXTRA_LOCATIONS_FILE]   (env API_PORT: proxy /soldera-api/)
set -e
WEBROOT=$(cd "${1:?usage: run-site.sh WEBROOT PORT WORKDIR [extra]}" && pwd)
PORT=${2:?PORT}; mkdir -p "${3:?WORKDIR}"; WORKDIR=$(cd "$3" && pwd)
EXTRA=${4:+$(cd "$(dirname "$4")" && pwd)/$(basename "$4")}
SOCK=$WORKDIR/mono.sock; rm -f "$SOCK"

# The host runs from WORKDIR with a config that keeps the legacy unhandled-exception policy: Mono's
# Novell LDAP reader thread can throw when a connection closes, which would end the whole host.
rm -f "$WORKDIR/fastcgi-mono-server4.exe"; cp /usr/lib/mono/4.5/fastcgi-mono-server4.exe "$WORKDIR/"
cat > "$WORKDIR/fastcgi-mono-server4.exe.config" <<CFG
<configuration><dllmap dll="fpm_helper" target="libfpm_helper.so"/>
<runtime><legacyUnhandledExceptionPolicy enabled="true"/></runtime></configuration>
CFG
MONO_IOMAP=all nohup mono "$WORKDIR/fastcgi-mono-server4.exe" /applications=/:"$WEBROOT" /socket=unix:"$SOCK" \
  /logfile="$WORKDIR/mono-fastcgi.log" /loglevels=Standard /printlog >"$WORKDIR/mono.out" 2>&1 &
echo $! > "$WORKDIR/mono.pid"

API=""; [ -n "$API_PORT" ] && API="location /soldera-api/ { proxy_pass http://127.0.0.1:$API_PORT/soldera-api/; }"
cat > "$WORKDIR/nginx.conf" <<CONF
user $(id -un) $(id -gn);
worker_processes 1;
pid $WORKDIR/nginx.pid;
error_log $WORKDIR/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $WORKDIR/nginx-access.log;
  client_body_temp_path $WORKDIR/tmp-body; proxy_temp_path $WORKDIR/tmp-proxy;
  fastcgi_temp_path $WORKDIR/tmp-fcgi; uwsgi_temp_path $WORKDIR/tmp-uwsgi; scgi_temp_path $WORKDIR/tmp-scgi;
  client_max_body_size 100m;
  # The same socket four times: Mono's FastCGI server now and then ends a request (an aborted thread)
  # before sending its headers, at times twice running; nginx then sends the request again instead of
  # answering 502.
  upstream mono { server unix:$SOCK max_fails=0; server unix:$SOCK max_fails=0; server unix:$SOCK max_fails=0; server unix:$SOCK max_fails=0; }
  server {
    listen 127.0.0.1:$PORT;
    root $WEBROOT;
    $API
    ${EXTRA:+include $EXTRA;}
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_param HTTP_HOST \$http_host;
      fastcgi_index Default.aspx;
      fastcgi_read_timeout 600s;
      fastcgi_next_upstream error invalid_header non_idempotent;
      fastcgi_pass mono;
    }
  }
}
CONF

for i in $(seq 100); do [ -S "$SOCK" ] && break; sleep 0.2; done
[ -S "$SOCK" ] || { echo "fastcgi-mono-server4 did not start, see $WORKDIR/mono.out" >&2; exit 1; }
nginx -p "$WORKDIR" -e "$WORKDIR/nginx-error.log" -c "$WORKDIR/nginx.conf"
echo "site on http://127.0.0.1:$PORT/ (mono pid $(cat "$WORKDIR/mono.pid"))"
