#!/usr/bin/env bash
# Installs what is missing (Mono, MariaDB, nginx, the FastCGI host), starts MariaDB on
# 127.0.0.1 and makes the database user of the settings (organiser / organiser).
set -e
pkgs=""
for p in mono-complete mariadb-server nginx-light mono-fastcgi-server4; do
    dpkg -s "$p" >/dev/null 2>&1 || pkgs="$pkgs $p"
done
if [ -n "$pkgs" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $pkgs >/dev/null
fi
if ! mysqladmin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mysqld_safe --bind-address=127.0.0.1 --lower-case-table-names=1 >/dev/null 2>&1 &)
    for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot -e "CREATE USER IF NOT EXISTS 'organiser'@'127.0.0.1' IDENTIFIED BY 'organiser';
CREATE USER IF NOT EXISTS 'organiser'@'localhost' IDENTIFIED BY 'organiser';
GRANT ALL ON *.* TO 'organiser'@'127.0.0.1'; GRANT ALL ON *.* TO 'organiser'@'localhost';"
