#!/usr/bin/env bash
# Builds, lays the site out in site/ and serves it on http://127.0.0.1:8080 until stopped;
# given a command, runs it while the site is up and stops with its exit code.
set -e
cd "$(dirname "$0")"
dotnet build -c Release src -o site/bin
cp -r stubs/site/. site/
mkdir -p site/_layouts/CFSharepointSSO
cp src/CFSSO.aspx site/_layouts/CFSharepointSSO/
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$PWD/site" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/site" -c "$PWD/stubs/nginx.conf" -g 'daemon off;' &
for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/_layouts/CFSharepointSSO/CFSSO.aspx && break
    sleep 1
done
if [ $# -gt 0 ]; then
    "$@"
else
    wait
fi
