#!/bin/bash
# Servers that the library's tests use, on loopback ports: servers.sh start|stop WORKDIR
#   FTP  127.0.0.1:12121  python3-pyftpdlib, user soldera/soldera123, root WORKDIR/ftp   (ftpd.pid)
#   SFTP 127.0.0.1:12222  openssh-server's sshd, user soldera-sftp/sftp123 (a local account made
#        here), chrooted to a root-owned folder /run/soldera-sftp.* holding "upload"    (sshd.pid)
#   PostgreSQL 127.0.0.1:15432  the database server that the console's connection tests reach,
#        its cluster in /tmp/soldera-pg.* owned by the postgres user (pg.root)
# sshd refuses a chroot under a world-writable folder such as /tmp, hence /run.
CMD=${1:?usage: servers.sh start|stop WORKDIR}; WORKDIR=${2:?usage: servers.sh start|stop WORKDIR}
FTP_PORT=12121; SFTP_PORT=12222; SFTP_USER=soldera-sftp; PG_PORT=15432
PGBIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | tail -1)
wait_port() { for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done; return 1; }

if [ "$CMD" = stop ]; then
  for f in ftpd.pid sshd.pid; do
    [ -f "$WORKDIR/$f" ] || continue
    pid=$(cat "$WORKDIR/$f"); kill "$pid" 2>/dev/null
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    kill -9 "$pid" 2>/dev/null; rm -f "$WORKDIR/$f"
  done
  [ -f "$WORKDIR/sftp.root" ] && rm -rf "$(cat "$WORKDIR/sftp.root")" "$WORKDIR/sftp.root"
  if [ -f "$WORKDIR/pg.root" ]; then
    su postgres -s /bin/sh -c "$PGBIN/pg_ctl -D $(cat "$WORKDIR/pg.root")/data -m fast stop" >/dev/null 2>&1
    rm -rf "$(cat "$WORKDIR/pg.root")" "$WORKDIR/pg.root"
  fi
  exit 0
fi

mkdir -p "$WORKDIR/ftp"; WORKDIR=$(cd "$WORKDIR" && pwd)
# pyftpdlib refuses SIZE in ASCII mode, and Mono's FtpWebRequest sends no TYPE I before SIZE.
/usr/bin/python3 - "$WORKDIR/ftp" $FTP_PORT >"$WORKDIR/ftpd.log" 2>&1 <<'PY' &
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer
class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        self._current_type = 'i'
        return FTPHandler.ftp_SIZE(self, path)
Handler.authorizer = DummyAuthorizer()
Handler.authorizer.add_user('soldera', 'soldera123', sys.argv[1], perm='elradfmw')
FTPServer(('127.0.0.1', int(sys.argv[2])), Handler).serve_forever()
PY
echo $! >"$WORKDIR/ftpd.pid"

id $SFTP_USER >/dev/null 2>&1 || useradd -M -d /nonexistent -s /usr/sbin/nologin $SFTP_USER
echo "$SFTP_USER:sftp123" | chpasswd
ROOT=$(mktemp -d /run/soldera-sftp.XXXXXX); echo "$ROOT" >"$WORKDIR/sftp.root"
chmod 755 "$ROOT"; mkdir "$ROOT/upload"; chown $SFTP_USER "$ROOT/upload"
mkdir -p /run/sshd
rm -f "$WORKDIR/ssh_host_ed25519_key"*; ssh-keygen -q -t ed25519 -N '' -f "$WORKDIR/ssh_host_ed25519_key"
cat >"$WORKDIR/sshd_config" <<EOF
ListenAddress 127.0.0.1
Port $SFTP_PORT
HostKey $WORKDIR/ssh_host_ed25519_key
PidFile $WORKDIR/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
AllowUsers $SFTP_USER
Subsystem sftp internal-sftp
ChrootDirectory $ROOT
ForceCommand internal-sftp
EOF
/usr/sbin/sshd -f "$WORKDIR/sshd_config" -E "$WORKDIR/sshd.log" || exit 1
PG=$(mktemp -d /tmp/soldera-pg.XXXXXX); echo "$PG" >"$WORKDIR/pg.root"; chown postgres "$PG"
su postgres -s /bin/sh -c "$PGBIN/initdb -D $PG/data -A trust -U postgres >$PG/initdb.log 2>&1 && \
  $PGBIN/pg_ctl -D $PG/data -o '-h 127.0.0.1 -p $PG_PORT -k $PG' -l $PG/server.log -w start >/dev/null" || exit 1
wait_port $FTP_PORT && wait_port $SFTP_PORT && wait_port $PG_PORT || exit 1
echo "ftp on 127.0.0.1:$FTP_PORT, sftp on 127.0.0.1:$SFTP_PORT, postgresql on 127.0.0.1:$PG_PORT"
