#!/usr/bin/env bash
# Installs what is missing from Debian's packages, then starts MariaDB, Redis and the mail sink
# and creates the database user. Safe to run again; run as root.
set -e
missing=""
command -v mariadbd >/dev/null || missing="$missing mariadb-server"
command -v redis-server >/dev/null || missing="$missing redis-server"
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || missing="$missing python3-aiosmtpd"
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

mysqladmin ping >/dev/null 2>&1 || service mariadb start
redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes --bind 127.0.0.1
# The mail sink stands in for a real mail server: every message sent is printed to this log.
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  nohup /usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 >>/tmp/apimanager-mail.log 2>&1 &
fi

mysql -e "CREATE USER IF NOT EXISTS 'apimanager'@'localhost' IDENTIFIED BY 'apimanager';
          CREATE USER IF NOT EXISTS 'apimanager'@'127.0.0.1' IDENTIFIED BY 'apimanager';
          GRANT ALL PRIVILEGES ON \`apimanager%\`.* TO 'apimanager'@'localhost';
          GRANT ALL PRIVILEGES ON \`apimanager%\`.* TO 'apimanager'@'127.0.0.1';"
for i in $(seq 30); do redis-cli ping >/dev/null 2>&1 && (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 1; done
