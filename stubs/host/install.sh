#!/bin/bash
# Installs the Debian 12 packages needed by stubs/host/*.sh, stubs/ldap/run-slapd.sh and test.sh (idempotent).
PKGS="curl mono-devel libgdiplus xvfb nodejs libmono-ldap4.0-cil mono-fastcgi-server4 libmono-system-web-services4.0-cil nginx-light slapd ldap-utils python3-pyftpdlib openssh-server postgresql"
MISSING=$(for p in $PKGS; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
[ -z "$MISSING" ] && exit 0
export DEBIAN_FRONTEND=noninteractive
apt-get install -y $MISSING || { apt-get update && apt-get install -y $MISSING; } || exit 1
# we run our own slapd/nginx by hand; keep the system services off
for s in slapd nginx ssh postgresql; do
  [ -x /etc/init.d/$s ] && { /etc/init.d/$s stop; update-rc.d $s disable; } >/dev/null 2>&1
done
exit 0
