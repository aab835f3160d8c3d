#!/usr/bin/env bash
# Starts SRPA on 127.0.0.1:$PORT (8080 by default): nginx in front of fastcgi-mono-server4 serving src/,
# and the SMTP sink that stands in for the mail server on the port Web.config names, logging to run/$PORT/smtp.log.
# Runs until stopped, then stops what it started.
set -e
cd "$(dirname "$0")"
ROOT=$PWD PORT=${PORT:-8080}
RUN=run/$PORT
[ -f src/bin/SRPA.dll ] || dotnet build src/SRPA.csproj
[ -f src/App_Data/SRPA.db ] || sqlite3 src/App_Data/SRPA.db < src/App_Data/schema.sql
mkdir -p $RUN src/uploads/pdfs
sed -e "s|@PORT@|$PORT|;s|@FCGI@|$((PORT + 1))|;s|@ROOT@|$ROOT|" nginx.conf > $RUN/nginx.conf
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > $RUN/smtp.log 2>&1 &
LD_LIBRARY_PATH=$ROOT/src/bin fastcgi-mono-server4 /applications=/:$ROOT/src /socket=tcp:127.0.0.1:$((PORT + 1)) &
nginx -c $ROOT/$RUN/nginx.conf -p $ROOT/$RUN &
wait -n
