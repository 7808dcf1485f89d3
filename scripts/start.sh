#!/usr/bin/env bash
# Builds the site and serves it with mono-fastcgi-server4 behind nginx on 127.0.0.1:8080.
# On MariaDB by default; "scripts/start.sh sqlite" serves it on an SQLite file instead.
set -e
cd "$(dirname "$0")/.."
root=$(pwd)
bash scripts/setup.sh
dotnet build Business/Business.csproj -c Release -nologo -v q
site="$root/build/site"
rm -rf "$site" && mkdir -p "$site/bin" "$root/build/nginx"
cp -r web/. "$site/"
cp Business/bin/Release/*.dll Business/bin/Release/*.config "$site/bin/"
if [ "$1" = "sqlite" ]; then
    db="$root/build/organiser.db"
    [ -f "$db" ] || python3 -c "import sqlite3,sys; sqlite3.connect(sys.argv[1]).executescript(open(sys.argv[2]).read())" "$db" web/App_Data/sqlite.sql
    sed -i -e "s|key=\"fyydbtype\" value=\"[^\"]*\"|key=\"fyydbtype\" value=\"sqlite\"|" \
        -e "s|key=\"fyydbconn\" value=\"[^\"]*\"|key=\"fyydbconn\" value=\"Data Source=$db\"|" "$site/Web.config"
elif [ -z "$(mysql -uroot -N -e "SHOW DATABASES LIKE 'organiser'")" ]; then
    mysql -uroot -e "CREATE DATABASE organiser DEFAULT CHARSET utf8mb4"
    mysql -uroot organiser < web/App_Data/mysql.sql
fi
cat > build/nginx/nginx.conf <<CONF
daemon off;
pid $root/build/nginx/nginx.pid;
error_log $root/build/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $root/build/nginx/body;
    fastcgi_temp_path $root/build/nginx/fastcgi;
    server {
        listen 127.0.0.1:8080;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
pkill -f "fastcgi-mono-server4.exe" || true
pkill -f "nginx -c $root/build/nginx/nginx.conf" || true
fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:9000 > build/fastcgi.log 2>&1 &
nginx -c "$root/build/nginx/nginx.conf" &
echo "Serving http://127.0.0.1:8080/handler.ashx (demo / demo123)"
wait
