#!/bin/bash
# Starts the web application on http://127.0.0.1:${PORT:-8080}: fastcgi-mono-server4 serves AlviZo.Web/ (build it first),
# nginx passes the requests to it. ./start.sh stop ends both.
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
RUN=/tmp/alvizo-web-$PORT
if [ "$1" = stop ]; then
    [ -f $RUN/nginx.pid ] && kill "$(cat $RUN/nginx.pid)" 2>/dev/null
    [ -f $RUN/mono.pid ] && kill "$(cat $RUN/mono.pid)" 2>/dev/null
    exit 0
fi
mkdir -p $RUN
cat > $RUN/nginx.conf <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { }
http {
    access_log off;
    client_max_body_size 50m;
    client_body_temp_path $RUN;
    fastcgi_temp_path $RUN;
    server {
        listen 127.0.0.1:$PORT;
        root $PWD/AlviZo.Web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 --applications=/:$PWD/AlviZo.Web --socket=tcp:127.0.0.1:$FCGI_PORT > $RUN/mono.log 2>&1 &
echo $! > $RUN/mono.pid
nginx -c $RUN/nginx.conf
for i in $(seq 60); do
    [ "$(curl -s -o /dev/null -w "%{http_code}" "http://127.0.0.1:$PORT/Login")" = 200 ] && exit 0
    sleep 1
done
echo "the web application did not answer on port $PORT" >&2
exit 1
