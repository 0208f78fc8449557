#!/bin/bash
# Installs what is missing, starts PostgreSQL, creates the service's database "timecheck" (schema and
# sample data) and the tests' own "timecheck_test", builds everything, runs the tests, then serves
# the web part and fetches its pages.
set -euo pipefail
cd "$(dirname "$0")"
PACKAGES="mono-devel mono-4.0-service mono-fastcgi-server4 mono-csharp-shell nginx-light postgresql curl"
if ! dpkg -s $PACKAGES > /dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACKAGES > /dev/null
fi

pg_lsclusters -h | grep -q online || pg_ctlcluster "$(pg_lsclusters -h | awk 'NR==1{print $1}')" main start
admin() { (cd / && runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"); }
admin -tc "SELECT 1 FROM pg_roles WHERE rolname = 'timecheck'" | grep -q 1 || admin -c "CREATE ROLE timecheck LOGIN PASSWORD 'timecheck'"
for db in timecheck timecheck_test; do
    admin -c "DROP DATABASE IF EXISTS $db" -c "CREATE DATABASE $db OWNER timecheck"
done
PGPASSWORD=timecheck psql -h 127.0.0.1 -U timecheck -d timecheck -q -v ON_ERROR_STOP=1 \
    -f 002_TimecheckDataProcess/database/schema.sql -f 002_TimecheckDataProcess/database/sample.sql

dotnet build
dotnet test --no-build

bash 001_part/serve.sh
trap 'bash 001_part/serve.sh stop' EXIT
fetch() { curl -sL -m 120 --retry 10 --retry-connrefused --retry-delay 2 "http://127.0.0.1:8080/$1"; }
grep -q 'Label1">Copyright 2026. All rights reserved.<' <<< "$(fetch FooterExample.aspx)"
grep -q 'an error occurred while processing your request' <<< "$(fetch Missing.aspx)"
echo "web: 2 passed, 0 failed"
