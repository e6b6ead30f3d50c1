#!/bin/sh
# Installs MariaDB where it is missing, starts it, waits for it and loads db/schema.sql (run as root).
set -e
command -v mariadbd >/dev/null || (apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server)
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
until mariadb-admin ping >/dev/null 2>&1; do sleep 1; done
mariadb --default-character-set=utf8mb4 < "$(dirname "$0")/schema.sql"
