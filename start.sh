#!/bin/sh
# Builds and starts the forum at http://127.0.0.1:8080/; "./start.sh stop" stops it.
cd "$(dirname "$0")"
if [ "$1" = stop ]; then
	kill $(cat obj/fastcgi.pid obj/nginx.pid)
	exit
fi
dotnet build -nologo -v q || exit 1
[ -f App_Data/netForum.db ] || sqlite3 App_Data/netForum.db < App_Data/schema.sql
fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:9000 > obj/fastcgi.log 2>&1 &
echo $! > obj/fastcgi.pid
nginx -p obj/ -c ../nginx.conf
