#!/usr/bin/env bash
# Installs MariaDB from Debian's packages when it is missing, starts it, and creates the
# capacitor database (loaded from db/schema.sql) and its user capacitor/capacitor at 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "CREATE USER IF NOT EXISTS 'capacitor'@'127.0.0.1' IDENTIFIED BY 'capacitor';
  GRANT ALL ON capacitor.* TO 'capacitor'@'127.0.0.1';
  GRANT ALL ON capacitor_test.* TO 'capacitor'@'127.0.0.1';"
if ! mariadb -e "USE capacitor" 2>/dev/null; then
  mariadb -e "CREATE DATABASE capacitor"
  mariadb capacitor < schema.sql
fi
