#!/bin/bash
# Serves the web part on http://127.0.0.1:8080/ (fastcgi-mono-server4 behind nginx), in the background.
# "bash 001_part/serve.sh stop" stops both.
set -e
cd "$(dirname "$0")"
if [ "$1" = stop ]; then
    nginx -p "$PWD/" -c nginx.conf -s stop || true
    pkill -f "fastcgi-mono-server4.exe /applications=/:$PWD/src" || true
    exit 0
fi
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > /dev/null 2>&1 &
nginx -p "$PWD/" -c nginx.conf
