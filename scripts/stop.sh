#!/bin/bash
# Stops the site and PostgreSQL that start.sh started
RUN=/tmp/pripo
[ -f $RUN/nginx.pid ] && kill "$(cat $RUN/nginx.pid)" 2>/dev/null
[ -f $RUN/fastcgi.pid ] && kill "$(cat $RUN/fastcgi.pid)" 2>/dev/null
runuser -u postgres -- /usr/lib/postgresql/15/bin/pg_ctl -D $RUN/pg -m fast stop >/dev/null 2>&1
rm -f $RUN/nginx.pid $RUN/fastcgi.pid
exit 0
