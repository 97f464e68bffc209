#!/bin/bash
# Installs what is missing, builds, starts PostgreSQL and the site on http://127.0.0.1:8080
# (nginx + fastcgi-mono-server4 stand in for IIS). "start.sh --fresh" recreates the database.
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
WEB=$ROOT/002_PRIPOv02/src/PRIPO_v02
RUN=/tmp/pripo
PG=/usr/lib/postgresql/15/bin

if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null \
    || ! command -v nginx >/dev/null || [ ! -x $PG/initdb ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-fastcgi-server4 nginx-light postgresql
fi

dotnet build "$ROOT/PRIPO_v02.slnx" -nologo -v q

mkdir -p $RUN
chown postgres $RUN
if [ ! -f $RUN/pg/PG_VERSION ]; then
    runuser -u postgres -- $PG/initdb -D $RUN/pg -A trust -U postgres >/dev/null
fi
if ! runuser -u postgres -- $PG/pg_ctl -D $RUN/pg status >/dev/null; then
    runuser -u postgres -- $PG/pg_ctl -D $RUN/pg -l $RUN/pg.log -w \
        -o "-c listen_addresses=127.0.0.1 -c port=5433 -k $RUN" start >/dev/null
fi
PSQL="psql -h 127.0.0.1 -p 5433 -U postgres -q"
if [ "$1" = "--fresh" ]; then
    $PSQL -c "DROP DATABASE IF EXISTS pripo WITH (FORCE)" postgres
    rm -f "$WEB"/Uploads/Presentations/*.*
fi
if ! $PSQL -tc "SELECT 1 FROM pg_database WHERE datname = 'pripo'" postgres | grep -q 1; then
    $PSQL -c "CREATE DATABASE pripo" postgres
    $PSQL -f "$ROOT/db/schema.sql" pripo
fi

# a fresh application, so that it reads the new database and build
[ -f $RUN/fastcgi.pid ] && kill "$(cat $RUN/fastcgi.pid)" 2>/dev/null && sleep 1
nohup fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:9001 > $RUN/fastcgi.log 2>&1 &
echo $! > $RUN/fastcgi.pid
cat > $RUN/nginx.conf <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_max_body_size 100m;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi_temp;
    server {
        listen 127.0.0.1:8080;
        root $WEB;
        location / {
            fastcgi_pass 127.0.0.1:9001;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
[ -f $RUN/nginx.pid ] && kill "$(cat $RUN/nginx.pid)" 2>/dev/null && sleep 1
nginx -c $RUN/nginx.conf

for i in $(seq 1 120); do
    curl -s -o /dev/null -f http://127.0.0.1:8080/ && break
    sleep 2
done
echo "PRIPO_v02 runs on http://127.0.0.1:8080 (admin / admin)"
