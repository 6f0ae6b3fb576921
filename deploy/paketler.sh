#!/usr/bin/env bash
# Installs the Debian packages that the site and its tests use.
set -eu
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel mono-fastcgi-server4 nginx python3-aiosmtpd fonts-dejavu-core libsqlite3-0 sqlite3 > /dev/null
